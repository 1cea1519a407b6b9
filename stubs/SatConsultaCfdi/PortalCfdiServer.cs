// Stand-in for the SAT's CFDI portal (portalcfdi.facturaelectronica.sat.gob.mx), which can't be reached from here: the
// pages that PlaywrightService reads and clicks, served under /portalcfdi/ from the folder of CFDI XML of the status
// service. The login checks the RFC and password (CIEC) against the folder's ciec.txt (one "RFC password" a line) and
// the captcha against the one shown; the queries of issued (by date and time) and received (by year, month and day)
// CFDI list those of the folder of the signed-in RFC, "Vigente" or "Cancelado" (cancelados.txt), each with its download.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace SatConsultaCfdi;

public static class PortalCfdiServer
{
    public const string PasswordsFile = "ciec.txt";
    private const string Root = "/portalcfdi/";
    private const string SessionCookie = "PortalCfdiSesion";
    private const string Prefix = "ctl00_MainContent_";
    private const int RecordsLimit = 500;
    private const string CaptchaCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    private sealed class Session
    {
        public string Captcha = string.Empty;
        public string? Rfc;
    }

    private static readonly ConcurrentDictionary<string, Session> _sessions = new();

    public static void Map(WebApplication app, string cfdiFolder, Dictionary<string, XElement> cfdiByUuid)
    {
        RouteGroupBuilder portal = app.MapGroup(Root);

        portal.MapGet("/", (HttpContext context) =>
        {
            Session session = Current(context);
            return session.Rfc is null
                ? LoginPage(session, string.Empty)
                : Page($"""
                    <p>RFC Autenticado: {WebUtility.HtmlEncode(session.Rfc)}</p>
                    <p><a href="{Root}ConsultaEmisor.aspx">Consultar Facturas Emitidas</a></p>
                    <p><a href="{Root}ConsultaReceptor.aspx">Consultar Facturas Recibidas</a></p>
                    <p><a href="{Root}logout.aspx?salir=y">Salir</a></p>
                    """);
        });

        portal.MapPost("/", async (HttpContext context) =>
        {
            IFormCollection form = await context.Request.ReadFormAsync();
            Session session = Current(context);
            string rfc = form["rfc"].ToString().Trim().ToUpperInvariant();
            string error = session.Captcha.Length == 0 || !string.Equals(form["userCaptcha"].ToString().Trim(), session.Captcha, StringComparison.OrdinalIgnoreCase)
                ? "El texto de la imagen no coincide."
                : !PasswordMatches(cfdiFolder, rfc, form["password"].ToString()) ? "El RFC o la contraseña son incorrectos." : string.Empty;
            if (error.Length > 0)
                return LoginPage(session, error);

            session.Rfc = rfc;
            return Results.Redirect(Root);
        });

        portal.MapGet("/logout.aspx", (HttpContext context) =>
        {
            _sessions.TryRemove(context.Request.Cookies[SessionCookie] ?? string.Empty, out _);
            return Results.Redirect(Root);
        });

        portal.MapMethods("/ConsultaEmisor.aspx", ["GET", "POST"], (HttpRequest request) => Query(request.HttpContext, true, cfdiFolder, cfdiByUuid));
        portal.MapMethods("/ConsultaReceptor.aspx", ["GET", "POST"], (HttpRequest request) => Query(request.HttpContext, false, cfdiFolder, cfdiByUuid));

        portal.MapGet("/RecuperaCfdi.aspx", (HttpContext context, string uuid) =>
        {
            Session session = Current(context);
            if (session.Rfc is null)
                return LoginPage(session, string.Empty);

            return cfdiByUuid.TryGetValue(uuid, out XElement? cfdi)
                && (ConsultaCfdiServer.Rfc(cfdi, "Emisor") == session.Rfc || ConsultaCfdiServer.Rfc(cfdi, "Receptor") == session.Rfc)
                ? Results.File(new Uri(cfdi.BaseUri).LocalPath, "text/xml", uuid.ToUpperInvariant() + ".xml")
                : Results.NotFound();
        });
    }

    /// <summary>The session of the browser's cookie; a new one when it has none.</summary>
    private static Session Current(HttpContext context)
    {
        if (context.Request.Cookies[SessionCookie] is string id && _sessions.TryGetValue(id, out Session? session))
            return session;

        id = Guid.NewGuid().ToString("N");
        context.Response.Cookies.Append(SessionCookie, id, new CookieOptions { HttpOnly = true, Path = Root });
        return _sessions[id] = new Session();
    }

    /// <summary>
    /// Checks the CIEC only against the folder's ciec.txt: the RFC without regard to case and the
    /// trimmed password exactly, with false when the file is missing. The SAT's portal checks it
    /// against its own records instead.
    /// </summary>
    private static bool PasswordMatches(string cfdiFolder, string rfc, string password)
    {
        string passwords = Path.Combine(cfdiFolder, PasswordsFile);
        return File.Exists(passwords) && File.ReadLines(passwords)
            .Select(line => line.Trim().Split(' ', 2))
            .Any(pair => pair.Length == 2 && string.Equals(pair[0], rfc, StringComparison.OrdinalIgnoreCase) && pair[1].Trim() == password);
    }

    /// <summary>The login form with a new captcha, kept in the session.</summary>
    private static IResult LoginPage(Session session, string error)
    {
        session.Captcha = string.Concat(Enumerable.Range(0, 6).Select(_ => CaptchaCharacters[RandomNumberGenerator.GetInt32(CaptchaCharacters.Length)]));

        StringBuilder svg = new("<svg xmlns='http://www.w3.org/2000/svg' width='180' height='50'><rect width='180' height='50' fill='#eef'/>");
        for (int i = 0; i < session.Captcha.Length; i++)
            svg.Append($"<text x='{12 + i * 27}' y='{32 + RandomNumberGenerator.GetInt32(-6, 7)}' font-family='monospace' font-size='28' transform='rotate({RandomNumberGenerator.GetInt32(-20, 21)} {22 + i * 27} 28)'>{session.Captcha[i]}</text>");
        for (int i = 0; i < 4; i++)
            svg.Append($"<line x1='0' y1='{RandomNumberGenerator.GetInt32(50)}' x2='180' y2='{RandomNumberGenerator.GetInt32(50)}' stroke='#669'/>");
        svg.Append("</svg>");

        return Page($"""
            <form method="post" action="{Root}">
              {(error.Length > 0 ? $"<p id=\"msgError\">{error}</p>" : string.Empty)}
              <p>RFC <input id="rfc" name="rfc"></p>
              <p>Contraseña <input id="password" name="password" type="password"></p>
              <div id="divCaptcha"><img alt="captcha" src="data:image/svg+xml;base64,{Convert.ToBase64String(Encoding.UTF8.GetBytes(svg.ToString()))}"></div>
              <p>Captcha <input id="userCaptcha" name="userCaptcha"></p>
              <input id="submit" type="submit" value="Enviar">
            </form>
            """);
    }

    /// <summary>The query form of issued or received CFDI, and after a search the table of those of the period.</summary>
    private static async Task<IResult> Query(HttpContext context, bool issued, string cfdiFolder, Dictionary<string, XElement> cfdiByUuid)
    {
        Session session = Current(context);
        if (session.Rfc is null)
            return LoginPage(session, string.Empty);

        IFormCollection form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty;
        string Value(string name, string byDefault) => form.TryGetValue(Prefix + name, out var value) ? value.ToString() : byDefault;
        IEnumerable<string> Numbers(int from, int to, string format = "0") => Enumerable.Range(from, to - from + 1).Select(n => n.ToString(format));

        StringBuilder page = new($"""
            <p>RFC Autenticado: {WebUtility.HtmlEncode(session.Rfc)}</p>
            <form method="post">
              <p><input type="radio" id="{Prefix}RdoFechas" name="{Prefix}Filtro" value="RdoFechas"{(form.Count > 0 ? " checked" : string.Empty)}> Fecha de emisión</p>
            """);
        Func<DateTime, bool> inPeriod;

        if (issued)
        {
            DateTime? Date(string calendar, string hour, string minuteAndSecond)
            {
                string day = Value(calendar + "_Calendario_text", DateTime.Today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                hour = Value(calendar + "_DdlHora", hour);
                string minute = Value(calendar + "_DdlMinuto", minuteAndSecond), second = Value(calendar + "_DdlSegundo", minuteAndSecond);
                page.Append($"""
                    <p>{calendar} <input id="{Prefix}{calendar}_Calendario_text" name="{Prefix}{calendar}_Calendario_text" value="{WebUtility.HtmlEncode(day)}">
                    {Select(calendar + "_DdlHora", Numbers(0, 23), hour)} {Select(calendar + "_DdlMinuto", Numbers(0, 59), minute)} {Select(calendar + "_DdlSegundo", Numbers(0, 59), second)}</p>
                    """);
                return DateTime.TryParseExact($"{day} {hour}:{minute}:{second}", "dd/MM/yyyy H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date : null;
            }

            DateTime? start = Date("CldFechaInicial2", "0", "0"), end = Date("CldFechaFinal2", "23", "59");
            inPeriod = date => date >= start && date <= end;
        }
        else
        {
            string year = Value("CldFecha_DdlAnio", DateTime.Today.Year.ToString()), month = Value("CldFecha_DdlMes", DateTime.Today.Month.ToString()), day = Value("CldFecha_DdlDia", "0");
            page.Append($"""
                <p>{Select("CldFecha_DdlAnio", Numbers(2011, DateTime.Today.Year), year)}
                {Select("CldFecha_DdlMes", Numbers(1, 12), month)}
                {Select("CldFecha_DdlDia", Numbers(0, 0).Concat(Numbers(1, 31, "00")), day)}</p>
                """);
            inPeriod = date => date.Year.ToString() == year && date.Month.ToString() == month && (day == "0" || date.Day.ToString("00") == day);
        }

        page.Append($"""
              <input type="submit" id="{Prefix}BtnBusqueda" name="{Prefix}BtnBusqueda" value="Buscar CFDI">
            </form>
            """);

        if (form.Count > 0)
        {
            List<KeyValuePair<string, XElement>> found = cfdiByUuid
                .Where(pair => ConsultaCfdiServer.Rfc(pair.Value, issued ? "Emisor" : "Receptor") == session.Rfc
                    && DateTime.TryParse(pair.Value.Attribute("Fecha")?.Value, CultureInfo.InvariantCulture, out DateTime date) && inPeriod(date))
                .OrderBy(pair => pair.Value.Attribute("Fecha")?.Value)
                .ToList();

            if (found.Count > RecordsLimit)
                page.Append($"<div id=\"{Prefix}PnlLimiteRegistros\">La consulta encontró {found.Count} registros; se muestran los primeros {RecordsLimit}. Reduzca el periodo.</div>");
            if (found.Count == 0)
                page.Append("<p>No existen registros que cumplan con los criterios de búsqueda ingresados.</p>");

            HashSet<string> cancelled = ConsultaCfdiServer.ListedLines(cfdiFolder, ConsultaCfdiServer.CancelledListFile);
            page.Append($"<table id=\"{Prefix}tblResult\"><tr><th></th><th>Folio Fiscal</th><th>RFC Emisor</th><th>RFC Receptor</th><th>Fecha de Emisión</th><th>Total</th><th>Estado del Comprobante</th></tr>");
            foreach ((string key, XElement cfdi) in found.Take(RecordsLimit))
            {
                string uuid = key.ToUpperInvariant();
                page.Append($"<tr><td><a name=\"BtnDescarga\" href=\"{Root}RecuperaCfdi.aspx?uuid={uuid}\">Descargar</a></td><td>{uuid}</td>"
                    + $"<td>{WebUtility.HtmlEncode(ConsultaCfdiServer.Rfc(cfdi, "Emisor"))}</td><td>{WebUtility.HtmlEncode(ConsultaCfdiServer.Rfc(cfdi, "Receptor"))}</td>"
                    + $"<td>{cfdi.Attribute("Fecha")?.Value}</td><td>${ConsultaCfdiServer.Total(cfdi).ToString("N2", CultureInfo.InvariantCulture)}</td>"
                    + $"<td>{(cancelled.Contains(uuid) ? "Cancelado" : "Vigente")}</td></tr>");
            }
            page.Append("</table>");
        }

        return Page(page.ToString());
    }

    private static string Select(string name, IEnumerable<string> values, string selected)
        => $"<select id=\"{Prefix}{name}\" name=\"{Prefix}{name}\">"
            + string.Concat(values.Select(value => $"<option value=\"{value}\"{(value == selected ? " selected" : string.Empty)}>{value}</option>"))
            + "</select>";

    internal static IResult Page(string body)
        => Results.Content($"<!DOCTYPE html><html lang=\"es\"><head><meta charset=\"utf-8\"><title>SAT</title></head><body>{body}</body></html>", "text/html; charset=utf-8");
}
