/*
 * Turns a CfdiModel sequence into a DataTable by reflection. It adds one column per public
 * instance property, in GetProperties order, unwrapping Nullable<T> to T because DataColumn cannot
 * take a Nullable type. It then adds one row per item, with values read in that same property
 * order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using DraleFen.JLectorCfdi.Models;

namespace DraleFen.JLectorCfdi.Reports.Helpers
{
    public static class CfdiDataTableHelpers
    {
        public static DataTable ToDataTable(this IEnumerable<CfdiModel> items)
        {
            return GetDataTable(items);
        }

        static DataTable GetDataTable<T>(IEnumerable<T> items)
        {
            var tb = new DataTable(typeof(T).Name);

            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var prop in props)
            {
                Type t = prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>)
                    ? Nullable.GetUnderlyingType(prop.PropertyType)
                    : prop.PropertyType;
                tb.Columns.Add(prop.Name, t);
            }

            foreach (T item in items)
            {
                // The values array follows the props order, so each value lands in its matching
                // column.
                var values = new object[props.Length];
                for (var i = 0; i < props.Length; i++)
                {
                    values[i] = props[i].GetValue(item, null);
                }

                tb.Rows.Add(values);
            }

            return tb;
        }
    }
}
