using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using exemplo;
using nfsetipos;
using plugins;
using proxy_torvivel_online_sylavio;
using servidor_torvivel;
using Xunit;

namespace tests
{
    // o servidor substituto do Torvivel numa porta livre, e a pasta de trabalho do integrador (configurador.txt, lotes/)
    public class Ambiente : IDisposable
    {
        /// <summary>
        /// The base address has no trailing slash, so callers append paths such as
        /// "/ws.vinhedo/Servidor.php".
        /// </summary>
        public readonly string Url;
        private readonly Servidor servidor;

        public Ambiente()
        {
            // The working directory is set to the build output so that the relative names resolve
            // there: configurador.txt for FunGenericas, empresas.txt for the server, and the
            // amostras and lotes folders.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Removing lotes makes each run start without that folder.
            if (Directory.Exists("lotes"))
                Directory.Delete("lotes", true);

            // Binding to port 0 lets the operating system pick a free port, which is read back and
            // released so Servidor can bind it.
            var livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();

            // Servidor reads each non-comment line of empresas.txt as
            // "inscricao;senha;token;atividades".
            servidor = new Servidor(porta, "empresas.txt");
            servidor.Iniciar();
            Url = "http://127.0.0.1:" + porta;
        }

        public void Dispose()
        {
            // Closing the listener makes GetContext throw in the server thread, which then
            // returns.
            servidor.Parar();
        }
    }

    /// <summary>
    /// IClassFixture gives every test in this class the same Ambiente, so issued notes and number
    /// counters carry over from test to test. The assertions therefore compare numbers with each
    /// other, for example a second lote's note being the first one's plus 1, rather than with fixed
    /// values.
    /// </summary>
    public class PluginTests : IClassFixture<Ambiente>
    {
        private readonly string url;
        private readonly plugin_torvivel_online_sylavio plugin = new plugin_torvivel_online_sylavio();

        public PluginTests(Ambiente ambiente)
        {
            url = ambiente.Url;
            // xUnit builds a new instance for each test, so this sets pt-BR again before every
            // test, including after the test that switches the thread to en-US.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
        }

        private static string Valor(string xml, string elemento)
        {
            // This returns the text of the first match only, non-greedy and without crossing line
            // breaks, or "" when there is none. For example, Valor("<a><Codigo>E98</Codigo></a>",
            // "Codigo") gives "E98".
            return Regex.Match(xml, "<" + elemento + ">(.*?)</" + elemento + ">").Groups[1].Value;
        }

        private string Chamar<T>(string operacao, string arquivo, Action<T> ajuste)
        {
            // T must be the type that LerRequisicao produces for this operation, or the cast
            // throws.
            var envio = (T)Program.LerRequisicao(operacao, Path.Combine("amostras", arquivo));
            ajuste(envio);
            // The certificate is an empty X509Certificate2 with no data; the server is reached
            // over plain http on 127.0.0.1.
            return Program.Chamar(plugin, operacao, envio, url, new X509Certificate2());
        }

        private string Enviar(string arquivo)
        {
            return Chamar<BeltaroEnviarLoteRpsEnvio>("BeltaroEnviarLoteRps", arquivo, envio => { });
        }

        private string ConsultarLote(string protocolo)
        {
            // Only the protocol is replaced; the prestador fields come from consultar_lote.xml.
            return Chamar<BeltaroConsultarLoteRpsEnvio>("BeltaroConsultarLoteRps", "consultar_lote.xml", envio => envio.ConsultarLoteRpsEnvio.Protocolo = protocolo);
        }

        private string ConsultarRps(string rps)
        {
            return Chamar<BeltaroConsultarNfseRpsEnvio>("BeltaroConsultarNfseRps", "consultar_nfse_rps.xml", envio => envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = rps);
        }

        private string Cancelar(string numero)
        {
            return Chamar<BeltaroCancelarNfseEnvio>("BeltaroCancelarNfse", "cancelar_nfse.xml", envio => envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = numero);
        }

        [Fact]
        public void EnviarLoteRps_com_acentos_e_ConsultarLoteRps_pelo_protocolo()
        {
            string envio1 = Enviar("enviar_lote_101.xml");
            // NumeroLote is the lote number from the sample, and the protocol comes back as the
            // note's verification code in the lote query.
            Assert.Equal("101", Valor(envio1, "NumeroLote"));
            string consulta1 = ConsultarLote(Valor(envio1, "Protocolo"));
            Assert.Equal("4", Valor(consulta1, "Situacao"));
            Assert.Equal(Valor(envio1, "Protocolo"), Valor(consulta1, "CodigoVerificacao"));

            string consulta2 = ConsultarLote(Valor(Enviar("enviar_lote_102.xml"), "Protocolo"));
            // Tests in one class run one at a time, so no other emission comes between these two
            // lotes and the note number goes up by exactly 1.
            Assert.Equal(int.Parse(Valor(consulta1, "Numero")) + 1, int.Parse(Valor(consulta2, "Numero")));

            // lote com dois RPS (101 e 103), numa cultura que não escreve a data como dd/MM/yyyy
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            // The file is read twice to get two separate object graphs, so renumbering the RPS in
            // outro leaves lote untouched.
            var lote = (BeltaroEnviarLoteRpsEnvio)Program.LerRequisicao("BeltaroEnviarLoteRps", "amostras/enviar_lote_101.xml");
            var outro = (BeltaroEnviarLoteRpsEnvio)Program.LerRequisicao("BeltaroEnviarLoteRps", "amostras/enviar_lote_101.xml");
            outro.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = "103";
            lote.EnviarLoteRpsEnvio.LoteRps.ListaRps = new[] { lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0], outro.EnviarLoteRpsEnvio.LoteRps.ListaRps[0] };
            // ComplementoRps is kept parallel to ListaRps, with one complement per RPS in the same
            // order, and QuantidadeRps matches the two RPS.
            lote.ComplementoRps = new[] { lote.ComplementoRps[0], outro.ComplementoRps[0] };
            lote.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps = 2;

            // The conversion is checked here on its own, without the server. The order of
            // numeroRps must follow ListaRps, and the date must stay dd-MM-yyyy even under en-US.
            string xml = plugin.ConverteEnviarLoteRpsEnvio(lote);
            Assert.Equal(new[] { "101", "103" }, Regex.Matches(xml, "<numeroRps>(.*?)<").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Contains("<dataEmissao>10-12-2026</dataEmissao>", xml);
            Assert.Equal("Avenida Independência", Regex.Match(xml, "<dadosServico>\\s*<logradouro>(.*?)<").Groups[1].Value);
            Assert.Contains("<cidade>3556701</cidade>", xml);

            // Sending the two-RPS lote returns the sample's lote number 101, and the lote query
            // reports situação 4.
            string resposta = Program.Chamar(plugin, "BeltaroEnviarLoteRps", lote, url, new X509Certificate2());
            Assert.Equal("101", Valor(resposta, "NumeroLote"));
            Assert.Equal("4", Valor(ConsultarLote(Valor(resposta, "Protocolo")), "Situacao"));
        }

        [Fact]
        public void ConsultarNfseRps_le_a_nota_gravada_no_envio()
        {
            string protocolo = Valor(Enviar("enviar_lote_101.xml"), "Protocolo");
            string numero = Valor(ConsultarLote(protocolo), "Numero");
            Assert.NotEqual("", numero);

            // RPS 101 may already have been sent by another test in this class, yet the answer
            // must match the note from this test's own sending.
            string resposta = ConsultarRps("101");
            Assert.Equal(numero, Valor(resposta, "Numero"));
            Assert.Equal(protocolo, Valor(resposta, "CodigoVerificacao"));
        }

        [Fact]
        public void CancelarNfse_e_segundo_cancelamento_recusado()
        {
            // The note number is taken from the lote query, because the sending answer only gives
            // the protocol.
            string numero = Valor(ConsultarLote(Valor(Enviar("enviar_lote_102.xml"), "Protocolo")), "Numero");

            string resposta = Cancelar(numero);
            Assert.Contains("<Confirmacao>", resposta);
            Assert.Equal(numero, Valor(resposta, "Numero"));

            // The server refuses a second cancellation of the same note with "já está cancelada",
            // and the plug-in must turn that into code E98.
            resposta = Cancelar(numero);
            Assert.Equal("E98", Valor(resposta, "Codigo"));
            Assert.Contains("já está cancelada", Valor(resposta, "Mensagem"));
        }

        [Fact]
        public void EnviarLoteRps_sem_token_ou_recusado_pelo_servico_responde_E99()
        {
            // This sample's CNPJ has no token in configurador.txt, so the refusal comes from the
            // plug-in before any call. In the next case the server answers 401, and its message is
            // passed on under the same code E99.
            string resposta = Enviar("enviar_lote_sem_token.xml");
            Assert.Equal("E99", Valor(resposta, "Codigo"));
            Assert.Equal("Ausencia do Token no configurador", Valor(resposta, "Mensagem"));

            resposta = Enviar("enviar_lote_token_errado.xml");
            Assert.Equal("E99", Valor(resposta, "Codigo"));
            Assert.StartsWith("Token de acesso inválido", Valor(resposta, "Mensagem"));
        }

        [Fact]
        public void Consultas_sem_nota_respondem_situacao_2_e_nota_nao_encontrada()
        {
            // With no note behind them, a lote query must give situação 2 and an RPS query the
            // "Nota não encontrada" message.
            Assert.Equal("2", Valor(ConsultarLote("PROTOCOLO-INEXISTENTE"), "Situacao"));
            Assert.StartsWith("Nota não encontrada para o RPS", Valor(ConsultarRps("999999"), "Mensagem"));
        }

        [Fact]
        public void Cliente_SOAP_emite_numera_e_cancela()
        {
            // A path ending in /Servidor.php makes the server answer through its SOAP handler
            // rather than the XML operations.
            var cliente = new NFSeTorvivelInformatica { Url = url + "/ws.vinhedo/Servidor.php" };
            // getToken matches the inscrição and password against empresas.txt and returns that
            // company's token.
            string token = cliente.getToken("12345", "senha123");
            Assert.Equal("tk-12345", token);
            Assert.Contains("0107", cliente.getActivity(token));

            var nota = plugin_torvivel_online_sylavio.ConverteJsonParaObject<NotaEmitida>(cliente.setInvoice(File.ReadAllText("amostras/nota.json"), token));
            Assert.Equal("900", nota.numeroRps);
            // Emitir hands out ProximaNota and then increments it, so the next number is the
            // issued one plus 1.
            Assert.Equal(int.Parse(nota.numeroNota) + 1, int.Parse(cliente.getNextInvoice(token)));
            Assert.Contains("Cancelada", cliente.setCancelNfeOnly("{\"numeroNota\":\"" + nota.numeroNota + "\"}", token));

            // The SOAP handler catches its own exceptions and returns "Erro: " plus the message as
            // an ordinary retorno string, not as a SOAP fault.
            Assert.StartsWith("Erro", cliente.getToken("12345", "senha-errada"));
        }

        [Fact]
        public void Arquivo_json_lido_por_rps_e_por_nota()
        {
            // A fresh folder under the temp path keeps this test clear of other notes and of other
            // runs.
            string dir = Path.Combine(Path.GetTempPath(), "notas_json_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The file name puts the note number first and the RPS number second, as in
            // "15-101.json".
            File.WriteAllText(Path.Combine(dir, "15-101.json"), "{\"numeroNota\":\"15\",\"numeroRps\":\"101\",\"codigoVerificacao\":\"ABC\"}");

            var nota = plugin_torvivel_online_sylavio.ConverteJsonParaObject<NotaEmitida>(plugin_torvivel_online_sylavio.LerArquivoPorRps(dir, "101"));
            Assert.Equal("15", nota.numeroNota);
            Assert.Equal("ABC", nota.codigoVerificacao);
            Assert.Contains("\"numeroRps\":\"101\"", plugin_torvivel_online_sylavio.LerArquivoPorNota(dir, "15"));
            Assert.Null(plugin_torvivel_online_sylavio.LerArquivoPorRps(dir, "102"));
            // Note "1" must not match the file of note 15, so the lookup by note number cannot be
            // a plain prefix match on the name.
            Assert.Null(plugin_torvivel_online_sylavio.LerArquivoPorNota(dir, "1"));
            Directory.Delete(dir, true);
        }
    }
}
