// Stand-in for the SAT's CFDI status service (ConsultaCFDIService.svc), CFDI portal and opinión de cumplimiento page,
// which can't be reached from here. Start: dotnet run --project stubs/SatConsultaCfdi -- <port> <folder with CFDI XML>
// and point the program at it: JCFDI_SAT_CONSULTA_URL=http://127.0.0.1:<port>/ConsultaCFDIService.svc,
// JCFDI_SAT_PORTAL_URL=http://127.0.0.1:<port>/portalcfdi/ and JCFDI_SAT_OPINION_URL=http://127.0.0.1:<port>/opinion/
using SatConsultaCfdi;

if (args.Length < 2 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("Uso: SatConsultaCfdi <puerto> <carpeta con XML de CFDI>");
    return 1;
}

await ConsultaCfdiServer.Create(port, args[1]).RunAsync();
return 0;
