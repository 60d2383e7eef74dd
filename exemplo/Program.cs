// Exemplo que faz a parte do integrador NFS-e: cria o plug-in e chama a operação pedida.
//   exemplo Versao | RetornaURLs
//   exemplo <operacao Beltaro...> <requisicao.xml> <url> [certificado.pfx] [senha]
//   exemplo Soap <url do Servidor.php> <inscricao municipal> <senha> <nota.json>
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using plugins;
using proxy_torvivel_online_sylavio;

namespace exemplo
{
    // resposta JSON de setInvoice, lida por ConverteJsonParaObject
    public class NotaEmitida
    {
        public string numeroNota;
        public string numeroRps;
        public string codigoVerificacao;
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            // Sets pt-BR for this thread and as the default for threads started later, so
            // culture-sensitive parsing and formatting anywhere in the process follow Brazilian
            // rules, such as a comma as the decimal separator.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            var plugin = new plugin_torvivel_online_sylavio();
            // With no arguments the operation is empty, which matches no branch and does not start
            // with "Beltaro", so the run ends at the usage message with exit code 2.
            string operacao = args.Length > 0 ? args[0] : "";

            if (operacao == "Versao")
            {
                string versao = "";
                // The plug-in writes the version into the ref string, which starts empty.
                plugin.Versao(ref versao);
                Console.WriteLine(versao);
                return 0;
            }
            if (operacao == "RetornaURLs")
            {
                string producao = "", homologacao = "";
                plugin.RetornaURLs(ref producao, ref homologacao);
                Console.WriteLine("producao: " + producao);
                Console.WriteLine("homologacao: " + homologacao);
                return 0;
            }

            // Soap needs the operation plus four values: URL, municipal registration, password and
            // note file. With fewer, "Soap" fails the Beltaro test below and the usage message is
            // shown.
            if (operacao == "Soap" && args.Length > 4)
            {
                var cliente = new NFSeTorvivelInformatica { Url = args[1] };
                string token = cliente.getToken(args[2], args[3]);
                Console.WriteLine("getToken: " + token);
                // A failed login is reported as text starting with "Erro" rather than as an
                // exception, and exit code 1 stops the later calls, which all need the token.
                if (token.StartsWith("Erro"))
                    return 1;
                Console.WriteLine("getActivity: " + cliente.getActivity(token));
                string emitida = cliente.setInvoice(File.ReadAllText(args[4]), token);
                Console.WriteLine("setInvoice: " + emitida);
                Console.WriteLine("getNextInvoice: " + cliente.getNextInvoice(token));
                // The setInvoice reply is read as a NotaEmitida, and that same note is cancelled
                // right away with reason code "2", so one Soap run covers both emission and
                // cancellation.
                var nota = plugin_torvivel_online_sylavio.ConverteJsonParaObject<NotaEmitida>(emitida);
                Console.WriteLine("setCancelNfeOnly: " + cliente.setCancelNfeOnly("{\"numeroNota\":\"" + nota.numeroNota + "\",\"codigoMotivo\":\"2\"}", token));
                return 0;
            }

            // Three conditions: the name starts with "Beltaro", the plug-in has a public method of
            // that name, and both the request file and the URL are given.
            if (!operacao.StartsWith("Beltaro") || typeof(plugin_torvivel_online_sylavio).GetMethod(operacao) == null || args.Length < 3)
            {
                Console.Error.WriteLine("uso: exemplo Versao | RetornaURLs | <BeltaroEnviarLoteRps|BeltaroConsultarLoteRps|BeltaroConsultarNfseRps|BeltaroConsultarNfse|BeltaroCancelarNfse> <requisicao.xml> <url> [certificado.pfx] [senha] | Soap <url> <inscricao> <senha> <nota.json>");
                return 2;
            }

            // The certificate file and its password are optional. For example,
            // "BeltaroEnviarLoteRps req.xml url cert.pfx" opens the pfx with an empty password,
            // and with no file an empty certificate is passed.
            var certificado = args.Length > 3 ? new X509Certificate2(args[3], args.Length > 4 ? args[4] : "") : new X509Certificate2();
            Console.WriteLine(Chamar(plugin, operacao, LerRequisicao(operacao, args[1]), args[2], certificado));
            return 0;
        }

        // a requisição da operação, lida do arquivo XML pelo tipo do primeiro parâmetro do método do plug-in
        public static object LerRequisicao(string operacao, string arquivo)
        {
            // The XML type is taken from the method's first parameter, so the file's root element
            // must match how XmlSerializer writes that type.
            using (var f = File.OpenRead(arquivo))
                return new XmlSerializer(typeof(plugin_torvivel_online_sylavio).GetMethod(operacao).GetParameters()[0].ParameterType).Deserialize(f);
        }

        // chama a operação do plug-in como o integrador e devolve a resposta (o parâmetro ref)
        public static string Chamar(plugin_torvivel_online_sylavio plugin, string operacao, object envio, string url, X509Certificate2 certificado)
        {
            // The plug-in methods are expected to take the request, URL, certificate and a ref
            // response string, in that order. After the call, Invoke leaves the new ref value in
            // the fourth array slot.
            var parametros = new object[] { envio, url, certificado, "" };
            typeof(plugin_torvivel_online_sylavio).GetMethod(operacao).Invoke(plugin, parametros);
            return (string)parametros[3];
        }
    }
}
