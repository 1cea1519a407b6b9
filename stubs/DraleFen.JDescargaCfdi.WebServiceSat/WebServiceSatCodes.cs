// Stand-in for the maker's DraleFen.JDescargaCfdi.WebServiceSat: the request states and verification codes of the
// SAT's mass-download web service.
namespace DraleFen.JDescargaCfdi.WebServiceSat.Helpers;

public record WebServiceSatCode(string Code, string Message);

public class WebServiceSatCodes
{
    public Dictionary<string, string> RequestStates { get; } = new()
    {
        ["0"] = "",
        ["1"] = "Aceptada",
        ["2"] = "En proceso",
        ["3"] = "Terminada",
        ["4"] = "Error: Revisar Mensaje",
        ["5"] = "Rechazada",
        ["6"] = "Vencida",
    };

    public Dictionary<string, WebServiceSatCode> BulkDownloadVerificationCodes { get; } = new[]
    {
        new WebServiceSatCode("5000", "Solicitud recibida con éxito"),
        new WebServiceSatCode("5002", "Se agotó las solicitudes de por vida"),
        new WebServiceSatCode("5003", "Tope máximo de elementos de la consulta"),
        new WebServiceSatCode("5004", "No se encontró la información"),
        new WebServiceSatCode("5005", "Solicitud duplicada"),
    }.ToDictionary(code => code.Code);
}
