/*
 * Turns NFS-e requests from the shared nfsetipos types into the XML shapes of one web service, and
 * turns that service's replies back into response XML in the nfse.xsd namespace, which it hands
 * back through a ref string. Sending a batch converts each RPS into a torvivel_online_sylavio.nfe
 * document and posts it with TransmiteHttps to url plus "/emitir_nfe". The Authorization header is
 * built from the municipal registration and a token kept in the configurator. On status 200 the
 * raw reply is saved under lotes/<cnpj>/<numeroRps>.xml. The query by RPS reads that saved file
 * and makes no call to the service, so it only finds notes sent earlier by this class from the
 * same working directory. Cancellation and the batch query follow the same convert, post and parse
 * pattern, and most failures become an error envelope instead of an exception.
 */
using nfsecomum;
using nfsetipos;
using Funcoes;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using torvivel_online_sylavio;
using consulta_nfse;
using cancela_nfse;

namespace plugins
{
    /// <summary>
    /// Each public operation has no return value and writes its output into the ref string
    /// resposta, so callers read the result from that argument.
    /// </summary>
    public class plugin_torvivel_online_sylavio
    {

        /// <summary>
        /// Versao reports this value, while VERSAO, which carries a leading "v", only goes into the
        /// log line written at the start of each operation.
        /// </summary>
        private const string VERSAONOVA = "20260709.1";
        private const string VERSAO = "v20260709.1";
        private const string CABECALHO = "<cabecalho versao=\"\"><versaoDados></versaoDados></cabecalho>";

        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Both addresses come back empty, so the caller has to pass the service base address as
        /// url to each operation, and TransmiteHttps appends "/" and the operation name to it.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "";
            homologacao = "";
        }

        /// <summary>
        /// Checks the token, optionally waits, converts the batch, posts it, then maps the reply:
        /// status 200 gives NumeroLote and Protocolo, other statuses give the service message as
        /// E99, and parse or lookup failures give E98.
        /// </summary>
        public void BeltaroEnviarLoteRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {

            Log.WriteLine("plugin_torvivel_online_sylavio BeltaroEnviarLoteRps " + VERSAO);

            // The cnpj serves as the configurator key for Token and Timeout, and also names the
            // folder under lotes where a successful reply is stored.
            String cnpj = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            String token = FunGenericas.BuscaComplementosConfigurador(cnpj, "Token");

            // A missing or empty token ends the call before any conversion or network traffic,
            // with E99 asking for the Token field.
            if (string.IsNullOrEmpty(token))
            {
                resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Ausencia do Token no configurador</Mensagem><Correcao> Inserir e preencher o campo \"Token\" no configurador </Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                return;
            }

            // The header value has the form "<InscricaoMunicipal>-<token>", so registration 12345
            // with token abc gives "12345-abc".
            token = envio.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal + "-" + token;

            // Only asterisks of the same length reach the log, so the log shows the header's
            // length but not its content.
            Log.WriteLine("Token: " + new string('*', token.Length));

            // Only the exact lowercase text "sim" triggers the wait, so "Sim" or "SIM" skips it;
            // when it applies, the calling thread is blocked for sixty seconds before anything is
            // sent.
            String hasTimeout = FunGenericas.BuscaComplementosConfigurador(envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item, "Timeout");
            if (hasTimeout.Equals("sim"))
            {
                Log.WriteLine("Inicio Timeout: " + System.DateTime.Now.ToString());
                System.Threading.Thread.Sleep(60000);
                Log.WriteLine("Fim Timeout: " + System.DateTime.Now.ToString());
            }


            String enviaconvertido = "";
            String resp = "";


            // Conversion and transmission run before the try block, so an exception raised by
            // either reaches the caller instead of becoming an E98 envelope.
            enviaconvertido = ConverteEnviarLoteRpsEnvio(envio);
            Log.WriteLine("Envio convertido \r\n" + enviaconvertido);

            // TransmiteHttps returns the body even for HTTP error statuses, and the exception text
            // when there is no response at all, so resp can be non-XML; LoadXml then throws and
            // the catch reports E98 with the parser's message.
            resp = TransmiteHttps(enviaconvertido, url, certificado, token, "emitir_nfe");
            Log.WriteLine("\n RESPOSTA\r\n" + resp);


            try
            {

                if (String.IsNullOrEmpty(resp))
                {
                    resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Resposta veio vazia!</Mensagem><Correcao>Verificar Log</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                    return;
                }


                // The reply is parsed as a whole document, so any reply that is not well-formed
                // XML lands in the catch below.
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(resp);



                // Success is decided by the first statusEmissao element in any namespace. If none
                // exists, [0] is null and the resulting exception becomes E98.
                if (doc.GetElementsByTagName("statusEmissao", "*")[0].InnerText.Equals("200", StringComparison.OrdinalIgnoreCase))
                {
                    // Both lookups take the first match, and a missing numeroRps or
                    // codigoVerificacao also ends in the E98 catch.
                    var numeroRps = doc.GetElementsByTagName("numeroRps", "*");
                    var codigoVerificacao = doc.GetElementsByTagName("codigoVerificacao", "*");

                    string numeroRpsValor = numeroRps[0].InnerText;
                    string codigoVerificacaoValor = codigoVerificacao[0].InnerText;

                    // Saving is best effort: a failure to create the folder or write the file is
                    // only logged, and the success envelope is still returned, but
                    // BeltaroConsultarNfseRps will then not find the note.
                    try
                    {
                        // The relative path resolves against the process's current directory and
                        // has the same shape that BeltaroConsultarNfseRps reads back.
                        string dir = Path.Combine(@"lotes", cnpj);

                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }

                        // The file is named after the RPS number from the service reply, so
                        // numeroRps 57 is stored as lotes/<cnpj>/57.xml, and an existing file of
                        // that name is overwritten because append is false.
                        string nomeArquivo = $"{numeroRpsValor}.xml";
                        string caminhoCompleto = Path.Combine(dir, nomeArquivo);

                        Log.WriteLine($"Gravando nota em: {caminhoCompleto}");

                        using (var sw = new StreamWriter(caminhoCompleto, false, System.Text.Encoding.UTF8))
                        {
                            // The reply is written as received, so the saved file keeps the
                            // service's own element names, which the RPS query searches for later.
                            sw.WriteLine(resp);
                        }
                    }
                    catch (Exception exSave)
                    {
                        Log.WriteLine("Erro ao salvar nota em lotes: " + exSave.Message);
                    }

                    // NumeroLote carries the service's RPS number, Protocolo carries its
                    // verification code, and DataRecebimento is the local clock at this moment
                    // rather than a time sent by the service.
                    var ret = new StringBuilder();
                    ret.Append("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");
                    ret.Append($"<NumeroLote>{numeroRpsValor}</NumeroLote>");
                    ret.Append($"<DataRecebimento>{DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")}</DataRecebimento>");
                    ret.Append($"<Protocolo>{codigoVerificacaoValor}</Protocolo>");
                    ret.Append("</EnviarLoteRpsResposta>");

                    resposta = ret.ToString();
                }
                else
                {
                    // The first messages element supplies the text, and its message attribute,
                    // when present, replaces the inner text; the same text fills both Mensagem and
                    // Correcao.
                    var message = doc.GetElementsByTagName("messages", "*");
                    var msg = message[0].InnerText;
                    if (message[0].Attributes["message"] != null)
                        msg = message[0].Attributes["message"].Value;

                    resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + msg + "</Mensagem><Correcao>" + msg + "</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                }
            }
            catch (Exception e)
            {
                // Correcao carries the exception message so the caller sees which lookup or parse
                // step failed.
                resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E98</Codigo><Mensagem>Verficiar Log do integrador para identificar erro</Mensagem><Correcao>" + e.Message + "</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
            }
        }

        /// <summary>
        /// Only logs the version and then throws NotImplementedException, so callers need
        /// BeltaroEnviarLoteRps to send batches.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            Log.WriteLine("plugin_torvivel_online_sylavio BeltaroEnviarLoteRpsSincrono " + VERSAO);
            throw new NotImplementedException("BeltaroEnviarLoteRpsSincrono não implementado");
        }

        /// <summary>
        /// Posts the protocol as codigoVerificacao to the consulta_nota operation. A "Sim" in
        /// notaExiste gives Situacao 4 with one note, any other answer gives Situacao 2, and an
        /// exception gives Situacao 1.
        /// </summary>
        public void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_torvivel_online_sylavio BeltaroConsultarLoteRps " + VERSAO);

            string enviaconvertido = ConverteConsultarLoteRpsEnvio(envio);
            Log.WriteLine("ENVIO convertido\r\n" + enviaconvertido);

            // No token is looked up here, so the Authorization header goes out with an empty
            // value.
            string resp = TransmiteHttps(enviaconvertido, url, certificado, "", "consulta_nota");
            Log.WriteLine("RESPOSTA\r\n" + resp);
            try
            {

                if (String.IsNullOrEmpty(resp))
                {
                    resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Resposta veio vazia!</Mensagem><Correcao>Verificar Log</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                    return;
                }

                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(resp);
                // The Count check means a reply without notaExiste takes the "does not exist"
                // branch instead of throwing.
                var notaExiste = doc.GetElementsByTagName("notaExiste", "*");

                // "Sim" is compared without regard to case, so "SIM" and "sim" are also accepted
                // as present.
                if (notaExiste.Count > 0 && notaExiste[0].InnerText.Equals("Sim", StringComparison.OrdinalIgnoreCase))
                {
                    var numeroNota = doc.GetElementsByTagName("numeroNota", "*");
                    var codigoVerificacao = doc.GetElementsByTagName("codVerificacao", "*");
                    // Every date in the built note is the current local time in sortable form
                    // (yyyy-MM-ddTHH:mm:ss), not a date taken from the service.
                    String inputData = System.DateTime.Now.ToString("s");
                    // The service's numeroNota fills both the NFS-e number and the RPS number, and
                    // Serie, Tipo and Status are fixed at 1.
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"nfse.xsd\"><Situacao>4</Situacao><ListaNfse>" +
                             "\n<CompNfse><Nfse><InfNfse><Numero>" + numeroNota[0].InnerText + "</Numero><CodigoVerificacao>" + codigoVerificacao[0].InnerText + "</CodigoVerificacao><DataEmissao>" + inputData + "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numeroNota[0].InnerText +
                             "</Numero><Serie>1</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + inputData + "</DataEmissao> <Status>" + "1" + "</Status></Rps><Competencia>" + inputData + "</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
                }
                else
                {
                    // Situacao 2 with E999 covers both a "no" answer and a reply without
                    // notaExiste.
                    resposta = "<ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>" + "2" + "</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E999</Codigo><Mensagem>Não foi possivel consultar a NfSe, pois ela não existe no banco de dados do sistema </Mensagem><Correcao>Verifique se a Nfse foi emitida corretamente </Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                }
            }
            catch (Exception e)
            {
                Log.WriteLine("Erro: " + e.Message);
                // Situacao 1 marks an exception, such as a reply that cannot be parsed or a note
                // without numeroNota or codVerificacao.
                resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_torvivel_online_sylavio \n " + e.Message + "</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }
        }


        /// <summary>
        /// Answers from the reply that BeltaroEnviarLoteRps saved on disk. A non-blank numeroNota
        /// in it gives Situacao 4, its absence gives Situacao 2, and a missing file gives a
        /// not-found envelope.
        /// </summary>
        public void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_torvivel_online_sylavio BeltaroConsultarNfseRps " + VERSAO);

            String cnpj = envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
            // TrimEnd only drops trailing whitespace, so "57 " looks for 57.xml, while leading
            // zeros are kept and "057" would look for 057.xml.
            String numero = envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero.TrimEnd();
            string arquivo = Path.Combine(@"lotes", cnpj, numero + ".xml");

            Log.WriteLine("Lendo nota em: " + arquivo);
            String resp = "";
            try
            {
                // Read the file as one string.
                using (System.IO.StreamReader myFile = new System.IO.StreamReader(arquivo, System.Text.Encoding.UTF8))
                {
                    // Trim removes surrounding whitespace, including the line break WriteLine
                    // added when the file was saved.
                    resp = myFile.ReadToEnd().Trim();
                }

                Log.WriteLine("RESPOSTA (arquivo)\r\n" + resp);
            }
            catch (Exception e)
            {
                // Any read failure, whether a missing folder, a missing file or a locked file, is
                // reported to the caller as a note not found for the RPS.
                Log.WriteLine("Arquivo não encontrado: " + e.Message);
                resposta = "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Nota não encontrada para o RPS </Mensagem><Correcao>Verifique se a NFS-e foi emitida corretamente.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                return;
            }

            try
            {
                if (String.IsNullOrEmpty(resp))
                {
                    resposta = "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Resposta veio vazia!</Mensagem><Correcao>Verificar Log</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                    return;
                }

                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(resp);

                // These lookups pass no namespace, unlike the send path, so they match only on the
                // element's full name; a prefixed element such as x:numeroNota would not be found.
                var numeroNotaNode = doc.GetElementsByTagName("numeroNota").Count > 0
                    ? doc.GetElementsByTagName("numeroNota")[0]
                    : null;
                var codigoVerificacaoNode = doc.GetElementsByTagName("codigoVerificacao").Count > 0
                    ? doc.GetElementsByTagName("codigoVerificacao")[0]
                    : null;

                // A non-blank numeroNota is required, while codigoVerificacao is optional and
                // becomes an empty string when absent.
                if (numeroNotaNode != null && !String.IsNullOrWhiteSpace(numeroNotaNode.InnerText))
                {
                    string numeroNota = numeroNotaNode.InnerText.Trim();
                    string codigoVerificacao = codigoVerificacaoNode != null ? codigoVerificacaoNode.InnerText.Trim() : "";
                    String inputData = System.DateTime.Now.ToString("s");

                    // The RPS Numero echoes the number the caller asked for, and all dates are the
                    // current local time.
                    resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                               "<Situacao>4</Situacao>" +
                               "<ListaNfse><CompNfse><Nfse><InfNfse><Numero>" + numeroNota + "</Numero><CodigoVerificacao>" + codigoVerificacao + "</CodigoVerificacao>" +
                               "<DataEmissao>" + inputData + "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numero + "</Numero></IdentificacaoRps>" +
                               "<DataEmissao>" + inputData + "</DataEmissao><Status>1</Status></Rps><Competencia>" + inputData + "</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarNfseRpsResposta>";
                    return;
                }
                else
                {
                    resposta = "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>2</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E999</Codigo><Mensagem>Não foi possível consultar a NFS-e no retorno do arquivo</Mensagem><Correcao>Verifique o XML salvo no log</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                }
            }
            catch (Exception e)
            {
                Log.WriteLine("Erro: " + e.Message);
                resposta = "<ConsultarNfseRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_torvivel_online_sylavio \n " + e.Message + "</Mensagem><Correcao>Verificar Log do integrador</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
            }

            // Reached only by the not-found-in-file and exception branches, because the success,
            // empty-file and unreadable-file paths return earlier.
            Log.WriteLine("RESPOSTA BeltaroConsultarNfseRps \n" + resposta);
        }
        public void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_torvivel_online_sylavio BeltaroConsultarNfse " + VERSAO);
            // The reply envelope comes entirely from Rotinas.OperacaoNaoImplementada, labelled
            // with the text "ConsultarNfseFaixa".
            resposta = Rotinas.OperacaoNaoImplementada("ConsultarNfseFaixa");
        }

        /// <summary>
        /// Converts the cancellation request, builds the Authorization header the same way as the
        /// send path but from IdentificacaoNfse, posts it to cancelar_nota, and maps status 200 to
        /// a confirmation or anything else to E98.
        /// </summary>
        public void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_torvivel_online_sylavio BeltaroCancelarNfse " + VERSAO);

            String enviaconvertido = "";
            String resp = "";

            // Conversion runs before the token check and outside any try, so a conversion
            // exception reaches the caller even when no token is configured.
            enviaconvertido = ConverteCancelarNfseEnvio(envio);

            Log.WriteLine("Envio convertido \r\n" + enviaconvertido);

            string token = FunGenericas.BuscaComplementosConfigurador(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item, "Token");
            if (string.IsNullOrEmpty(token))
            {
                resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Ausencia do Token no configurador</Mensagem><Correcao> Inserir e preencher o campo \"Token\" no configurador </Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                return;
            }

            token = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal + "-" + token;
            Log.WriteLine("Token: " + new string('*', token.Length));

            resp = TransmiteHttps(enviaconvertido, url, certificado, token, "cancelar_nota");

            Log.WriteLine("RESPOSTA \r\n" + resp);

            try
            {
                // An empty reply skips parsing and goes straight to the E99 "Resposta veio vazia!"
                // envelope in the else branch.
                if (!String.IsNullOrEmpty(resp))
                {
                    var doc = new System.Xml.XmlDocument();
                    doc.LoadXml(resp);

                    // Uses the same rule as sending: the first statusEmissao element in any
                    // namespace must read "200".
                    if (doc.GetElementsByTagName("statusEmissao", "*")[0].InnerText.Equals("200", StringComparison.OrdinalIgnoreCase))
                    {
                        var numNota = doc.GetElementsByTagName("numeroNota", "*");
                        var codVerificacao = doc.GetElementsByTagName("codigoVerificacao", "*");
                        string cnpj = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
                        string inscricaoMunicipal = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
                        string codigoMunicipio = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio.ToString();

                        // The confirmation echoes the request's CNPJ, registration and
                        // municipality, takes the number from the reply's first numeroNota, always
                        // sets CodigoCancelamento to 2 whatever motive was requested, and stamps
                        // DataHora with the local clock.
                        resposta = "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                    "<RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao><Pedido><InfPedidoCancelamento>" +
                                    "<IdentificacaoNfse><Numero>" + numNota[0].InnerText + "</Numero><CpfCnpj><Cnpj>" + cnpj +
                                    "</Cnpj></CpfCnpj><InscricaoMunicipal>" + inscricaoMunicipal + "</InscricaoMunicipal>" +
                                    "<CodigoMunicipio>" + codigoMunicipio + "</CodigoMunicipio></IdentificacaoNfse>" +
                                    "<CodigoCancelamento>2</CodigoCancelamento>" +
                                    "</InfPedidoCancelamento></Pedido><DataHora>" + System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";
                    }
                    else
                    {
                        // The message text is chosen the same way as on the send path, with the
                        // message attribute taking precedence over the inner text.
                        var message = doc.GetElementsByTagName("messages", "*");
                        var msg = message[0].InnerText;
                        if (message[0].Attributes["message"] != null)
                            msg = message[0].Attributes["message"].Value;

                        resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E98</Codigo><Mensagem>" + msg + "</Mensagem><Correcao>" + msg + "</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
                    }
                }
                else
                {
                    resposta = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Resposta veio vazia!</Mensagem><Correcao>Verificar Log</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
                }
            }
            catch (Exception e)
            {
                Log.WriteLine("Erro cancelar Nfse " + e.Message);
                // The exception text is only logged and does not appear in the envelope returned
                // to the caller.
                resposta = "<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_torvivel_online_sylavio</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
            }
        }

        /// <summary>
        /// Serializes a consulta whose codigoVerificacao is the batch protocol and whose
        /// inscricaoMunicipal is the provider's, for the consulta_nota operation.
        /// </summary>
        public string ConverteConsultarLoteRpsEnvio(nfsetipos.BeltaroConsultarLoteRpsEnvio orig)
        {
            consulta_nfse.consulta dest = new consulta_nfse.consulta();
            dest.codigoVerificacao = orig.ConsultarLoteRpsEnvio.Protocolo;
            dest.inscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            return ObjectToXml(dest);
        }

        /// <summary>
        /// Builds the same consulta shape from an RPS query, using the RPS number as
        /// codigoVerificacao, but returns the object rather than serialized XML.
        /// </summary>
        public consulta_nfse.consulta ConverteConsultarNfseRpsEnvio(nfsetipos.BeltaroConsultarNfseRpsEnvio orig)
        {
            consulta_nfse.consulta dest = new consulta_nfse.consulta();
            dest.codigoVerificacao = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;
            dest.inscricaoMunicipal = orig.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;
            return dest;
        }

        /// <summary>
        /// Builds one nfeNotaFiscal per RPS, with QuantidadeRps setting both the array length and
        /// the loop count. ListaRps and ComplementoRps are read with the same index, so both need
        /// at least that many entries, and the provider address and city come from ComplementoLote,
        /// shared by every note.
        /// </summary>
        public string ConverteEnviarLoteRpsEnvio(BeltaroEnviarLoteRpsEnvio orig)
        {
            torvivel_online_sylavio.nfe dest = new global::torvivel_online_sylavio.nfe();

            dest.Items = new nfeNotaFiscal[orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps];

            for (int i = 0; i < orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps; i++)
            {
                torvivel_online_sylavio.nfeNotaFiscal notaFiscal = new torvivel_online_sylavio.nfeNotaFiscal();
                // Each of the four sections of a note is a one-element array, filled below with
                // SetValue at index 0.
                notaFiscal.dadosPrestador = new nfeNotaFiscalDadosPrestador[1];
                notaFiscal.dadosServico = new nfeNotaFiscalDadosServico[1];
                notaFiscal.dadosTomador = new nfeNotaFiscalDadosTomador[1];
                notaFiscal.detalheServico = new nfeNotaFiscalDetalheServico[1];

                global::nfsetipos.tcInfRps Rps = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps;
                // The emission date is printed and then parsed back by FormatDate, ending as
                // day-month-year joined by dashes, with the time dropped.
                string dataEmissao = Rps.DataEmissao.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                string dataEmissaoF = FormatDate(dataEmissao, "dd/MM/yyyy HH:mm:ss");
                global::nfsetipos.tcDadosServico serv = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Servico;
                global::nfsetipos.tcValores val = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.IBSCBS.valores;
                global::nfsetipos.tcEndereco endereco = orig.ComplementoLote.DadosPrestador.Endereco;
                string cidadePrestador = orig.ComplementoLote.NomeMunicipioPrestador;
                string observacao = orig.ComplementoRps[i].Observacao;
                global::nfsetipos.tcDadosTomador tomador = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Tomador;

                // The CEP is expected as eight digits without a hyphen, so "12345678" becomes
                // "12345-678", and a shorter value throws ArgumentOutOfRangeException.
                string cepPart1 = endereco.Cep.Substring(0, 5);
                string cepPart2 = endereco.Cep.Substring(5, 3);
                string enderecocep = cepPart1 + "-" + cepPart2;

                torvivel_online_sylavio.nfeNotaFiscalDadosPrestador dadosPrestadorItems = new torvivel_online_sylavio.nfeNotaFiscalDadosPrestador();
                dadosPrestadorItems.dataEmissao = dataEmissaoF;
                // The registration is left-padded with zeros to nine characters, so "12345"
                // becomes "000012345", and longer values pass through unchanged.
                dadosPrestadorItems.im = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal.PadLeft(9, '0');
                // loteRps receives the text of the RPS Tipo value, and numeroRps is copied as it
                // stands.
                dadosPrestadorItems.loteRps = Rps.IdentificacaoRps.Tipo.ToString();
                dadosPrestadorItems.numeroRps = Rps.IdentificacaoRps.Numero;

                notaFiscal.dadosPrestador.SetValue(dadosPrestadorItems, 0);

                torvivel_online_sylavio.nfeNotaFiscalDadosServico dadosServicoItems = new torvivel_online_sylavio.nfeNotaFiscalDadosServico();
                dadosServicoItems.bairro = endereco.Bairro;
                dadosServicoItems.cep = enderecocep;
                dadosServicoItems.cidade = cidadePrestador;
                dadosServicoItems.complemento = endereco.Complemento;
                dadosServicoItems.logradouro = endereco.Endereco;
                dadosServicoItems.numero = endereco.Numero;
                dadosServicoItems.pais = "Brasil";
                dadosServicoItems.uf = endereco.Uf;

                notaFiscal.dadosServico.SetValue(dadosServicoItems, 0);

                torvivel_online_sylavio.nfeNotaFiscalDetalheServico detalheServicoItems = new torvivel_online_sylavio.nfeNotaFiscalDetalheServico();
                // Amounts are printed with the current culture, and swapping a comma for a period
                // gives a point decimal in every case, so "12,50" becomes "12.50".
                detalheServicoItems.cofins = serv.Valores.ValorCofins.ToString().Replace(",", ".");
                detalheServicoItems.csll = serv.Valores.ValorCsll.ToString().Replace(",", ".");
                detalheServicoItems.deducaoMaterial = "0";
                detalheServicoItems.descontoIncondicional = serv.Valores.DescontoIncondicionado.ToString().Replace(",", ".");
                detalheServicoItems.inss = serv.Valores.ValorInss.ToString().Replace(",", ".");
                detalheServicoItems.ir = serv.Valores.ValorIr.ToString().Replace(",", ".");

                // ibs and cbs are set only when their groups exist in the IBS/CBS totals;
                // otherwise they keep their default value.
                if (val.trib.total.IBSCBSTot.gIBS != null)
                {
                    detalheServicoItems.ibs = val.trib.total.IBSCBSTot.gIBS.vIBS.ToString().Replace(",", ".");
                }

                if (val.trib.total.IBSCBSTot.gCBS != null)
                {
                    detalheServicoItems.cbs = val.trib.total.IBSCBSTot.gCBS.vCBS.ToString().Replace(",", ".");
                }

                // issRetido is whatever text the source IssRetido value prints, with no mapping
                // applied.
                detalheServicoItems.issRetido = serv.IssRetido.ToString();

                detalheServicoItems.item = new nfeNotaFiscalDetalheServicoItem[1];
                detalheServicoItems.item[0] = new nfeNotaFiscalDetalheServicoItem();
                detalheServicoItems.item[0].aliquota = serv.Valores.Aliquota.ToString().Replace(",", ".");
                detalheServicoItems.item[0].codigo = serv.ItemListaServico;
                // Dots are removed from the NBS code, so "1.23.45" is sent as "12345", and an
                // empty code leaves nbs unset.
                if (!String.IsNullOrEmpty(serv.CodigoNbs))
                {
                    detalheServicoItems.item[0].nbs = serv.CodigoNbs.Replace(".", "");
                }
                detalheServicoItems.item[0].descricao = serv.Discriminacao;
                detalheServicoItems.item[0].valor = serv.Valores.ValorServicos.ToString().Replace(",", ".");
                detalheServicoItems.obs = observacao;
                detalheServicoItems.pisPasep = serv.Valores.ValorPis.ToString().Replace(",", ".");








                notaFiscal.detalheServico.SetValue(detalheServicoItems, 0);


                nfeNotaFiscalDadosTomador dadosTomadorItems = new torvivel_online_sylavio.nfeNotaFiscalDadosTomador();
                // With no tomador, an empty dadosTomador is still added so every note has its four
                // sections.
                if (tomador != null)
                {
                    dadosTomadorItems.aoConsumidor = "N";
                    dadosTomadorItems.documento = tomador.IdentificacaoTomador.CpfCnpj.Item;
                    dadosTomadorItems.email = tomador.Contato.Email;
                    dadosTomadorItems.ie = "";
                    dadosTomadorItems.nomeTomador = tomador.RazaoSocial;
                    dadosTomadorItems.numero = tomador.Endereco != null ? tomador.Endereco.Numero : null;
                    dadosTomadorItems.pais = "Brasil";
                    // A document longer than eleven characters is treated as a company ("J"), and
                    // eleven or fewer as a person ("F").
                    if (tomador.IdentificacaoTomador.CpfCnpj.Item.Length > 11)
                    {
                        dadosTomadorItems.tipoDoc = "J";
                    }
                    else
                    {
                        dadosTomadorItems.tipoDoc = "F";
                    }
                    dadosTomadorItems.uf = tomador.Endereco != null ? tomador.Endereco.Uf : null;

                    // The address fields are filled only when an address exists, and the tomador
                    // CEP must be eight characters long, the same rule as the provider's.
                    if (tomador.Endereco != null)
                    {
                        string cepTomador = tomador.Endereco.Cep.Substring(0, 5);
                        string cepTomador2 = tomador.Endereco.Cep.Substring(5, 3);
                        string enderecoceptomador = cepTomador + "-" + cepTomador2;

                        dadosTomadorItems.bairro = tomador.Endereco.Bairro;
                        dadosTomadorItems.cep = enderecoceptomador;
                        // The tomador's cidade receives the municipality code as text, while the
                        // provider's cidade above receives the municipality name.
                        dadosTomadorItems.cidade = tomador.Endereco.CodigoMunicipio.ToString();
                        dadosTomadorItems.complemento = tomador.Endereco.Complemento;
                        dadosTomadorItems.logradouro = tomador.Endereco.Endereco;
                    }
                }

                notaFiscal.dadosTomador.SetValue(dadosTomadorItems, 0);
                dest.Items.SetValue(notaFiscal, i);
            }

            return ObjectToXml(dest);
        }

        public consulta_nfse.consulta ConverteConsultarNfseEnvio(nfsetipos.BeltaroConsultarNfseEnvio orig)
        {
            consulta_nfse.consulta dest = new consulta_nfse.consulta();
            dest.codigoVerificacao = orig.ConsultarNfseFaixaEnvio.Faixa.ToString();
            dest.inscricaoMunicipal = orig.ConsultarNfseFaixaEnvio.Prestador.InscricaoMunicipal;
            return dest;
        }

        /// <summary>
        /// Serializes a single cancelation item holding the motive code and a note number that may
        /// be shortened.
        /// </summary>
        public string ConverteCancelarNfseEnvio(nfsetipos.BeltaroCancelarNfseEnvio orig)
        {
            cancela_nfse.nfe dest = new global::cancela_nfse.nfe();

            dest.Items = new global::cancela_nfse.nfeCancelaNota[1];
            global::cancela_nfse.nfeCancelaNota cancelaNota = new cancela_nfse.nfeCancelaNota();

            global::nfsetipos.tcInfPedidoCancelamento infPedidoCancelamento = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento;

            cancelaNota.codigoMotivo = infPedidoCancelamento.CodigoCancelamento.ToString();

            // Numbers longer than six characters keep only their last four, with leading zeros
            // stripped, so "1000000123" gives "0123" and then "123"; if those four are all zeros
            // the result is an empty string.
            if (infPedidoCancelamento.IdentificacaoNfse.Numero.Length > 6)
            {
                string numero = infPedidoCancelamento.IdentificacaoNfse.Numero;
                string ultimosDigitos = numero.Substring(numero.Length - 4) ;
                
                cancelaNota.numeroNota = ultimosDigitos.TrimStart('0');
            }
            else
            {
                cancelaNota.numeroNota = infPedidoCancelamento.IdentificacaoNfse.Numero;


            }
            dest.Items.SetValue(cancelaNota, 0);

            return ObjectToXml(dest);
        }


        /// <summary>
        /// Returns the text of the first file in dir whose name contains "-&lt;numeroRps&gt;.json",
        /// so RPS 7 matches "x-7.json" but not "x-17.json". Read errors are logged and give null,
        /// and so does the case where no file matches.
        /// </summary>
        public static string LerArquivoPorRps(string dir, string numeroRps)
        {
            // Directory.GetFiles sets the search order and throws when dir does not exist, and
            // this loop does not catch that exception.
            foreach (var file in Directory.GetFiles(dir))
            {
                string fileName = Path.GetFileName(file);
                if (fileName.Contains("-" + numeroRps + ".json"))
                {
                    try
                    {
                        Log.WriteLine("Nome do arquivo " + fileName);

                        using (StreamReader reader = new StreamReader(file))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine("Erro LerArquivoPorRps: " + e.Message);
                        return null;
                    }
                }
            }

            Log.WriteLine("LerArquivoPorRps - Arquivo não encontrado");
            return null;
        }

        /// <summary>
        /// Returns the first file in dir whose name starts with "&lt;numeroNota&gt;-" and ends with
        /// ".json", so note 12 matches "12-abc.json" but not "112-abc.json"; no match or a read
        /// error gives null.
        /// </summary>
        public static string LerArquivoPorNota(string dir, string numeroNota)
        {
            foreach (var file in Directory.GetFiles(dir))
            {
                string fileName = Path.GetFileName(file);
                if (fileName.StartsWith(numeroNota + "-") && fileName.EndsWith(".json"))
                {
                    try
                    {
                        Log.WriteLine("Nome do arquivo " + fileName);

                        using (StreamReader reader = new StreamReader(file))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine("Erro LerArquivoPorNota: " + e.Message);
                        return null;
                    }
                }
            }

            Log.WriteLine("LerArquivoPorNota - Arquivo não encontrado");
            return null;
        }

        /// <summary>
        /// Serializes obj with XmlSerializer for its static type T and turns the stream bytes into
        /// a UTF-8 string.
        /// </summary>
        private string ObjectToXml<T>(T obj)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding
            // xmlns:xsi and xmlns:xsd declarations to the root element.
            namespaces.Add(string.Empty, string.Empty);
            using (var ms = new MemoryStream())
            {
                // UTF8Encoding(false) writes no byte-order mark, so the returned string does not
                // start with one.
                serializer.Serialize(new StreamWriter(ms, new UTF8Encoding(false)), obj, namespaces);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Posts xml to url + "/" + operacao with the client certificate and the Authorization
        /// header, and returns the response body. A WebException gives the error response body or,
        /// without one, the exception message, so callers cannot tell success bodies from error
        /// text without parsing them.
        /// </summary>
        public string TransmiteHttps(string xml, string url, X509Certificate2 certificado, string token, string operacao)
        {
            try
            {
                // ServicePointManager is static, so this setting applies to every later request in
                // the process, not only to this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls |
                    SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + "/" + operacao);
                request.ClientCertificates.Add(certificado);
                request.Method = "POST";
                // The token is sent unchanged as the header value, and an empty token still adds
                // an empty Authorization header.
                request.Headers.Add("Authorization", token);
                request.ContentType = "text/xml";
                var buffer = Encoding.UTF8.GetBytes(xml);
                // The length is the count of UTF-8 bytes rather than characters, which matters for
                // accented text, and it must match the bytes written below.
                request.ContentLength = buffer.Length;

                var requestStream = request.GetRequestStream();

                requestStream.Write(buffer, 0, buffer.Length);
                requestStream.Close();

                using (var response = request.GetResponse())
                    return new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
            catch (WebException e)
            {
                if (e.Response != null)
                {
                    using (var errorResponse = e.Response)
                    {
                        using (StreamReader reader = new StreamReader(errorResponse.GetResponseStream()))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
                // Exceptions other than WebException are not caught here and reach the operation
                // that called this method.
                return e.Message;
            }
        }

        /// <summary>
        /// Reads a JSON string as UTF-8 bytes into a T with DataContractJsonSerializer, and
        /// malformed JSON or a mismatched shape throws.
        /// </summary>
        public static T ConverteJsonParaObject<T>(string jsonString)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(jsonString));
            T obj = (T)ser.ReadObject(stream);
            stream.Close();
            return obj;
        }
        /// <summary>
        /// Parses originalString exactly by inputFormat with the invariant culture and returns
        /// day-month-year with dashes, for example "dd/MM/yyyy HH:mm:ss" input giving "DD-MM-YYYY";
        /// text that does not match throws FormatException.
        /// </summary>
        public static string FormatDate(string originalString, string inputFormat)
        {
            string output = DateTime.ParseExact(
                originalString,
                inputFormat,
                CultureInfo.InvariantCulture
            ).ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);

            return output;
        }

        /// <summary>
        /// Same exact parse as FormatDate, but the output keeps the time as year-month-day, a
        /// literal T and hours:minutes:seconds, with no offset or time zone.
        /// </summary>
        public static string FormatDateTime(string originalString, string inputFormat)
        {
            string output = DateTime.ParseExact(
                originalString,
                inputFormat,
                CultureInfo.InvariantCulture
            )
                .ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);

            return output;
        }
    }
}
