/*
 * Wraps a list of ImpRetenido so it can be enumerated directly or replaced as a whole through
 * ImpRetenidos.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.Models;

[SuppressMessage("Critical Code Smell", "S3242:Method parameters should be declared with base types", Justification = "<Pending>")]
public class ImpRetenidosR : IEnumerable<ImpRetenido>
{
	private List<ImpRetenido> _impRetenidosR = [];

	/// <summary>
	/// The setter swaps the list that enumeration reads, so later enumerations follow the new list.
	/// </summary>
	public List<ImpRetenido> ImpRetenidos
	{
		get { return _impRetenidosR; }
		set { _impRetenidosR = value; }
	}

	public IEnumerator<ImpRetenido> GetEnumerator()
	{
		return _impRetenidosR.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
