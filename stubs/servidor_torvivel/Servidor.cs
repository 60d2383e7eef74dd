// Substituto do web service Torvivel online, que não se alcança daqui: um HttpListener em 127.0.0.1 que atende
// emitir_nfe, consulta_nota e cancelar_nota (XML) e, no caminho ws.vinhedo/Servidor.php, o serviço SOAP
// (getToken, getNextInvoice, getActivity, setInvoice, setCancelNfeOnly). As empresas vêm do arquivo dado;
// as notas emitidas ficam em memória enquanto o servidor roda.
//   servidor_torvivel <porta> <empresas.txt>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml;

namespace servidor_torvivel
{
    public class Empresa
    {
        public string InscricaoMunicipal, Senha, Token, Atividades;
        public int ProximaNota = 1;
    }

    public class Nota
    {
        public Empresa Empresa;
        public int Numero;
        public string Rps, CodigoVerificacao;
        public bool Cancelada;
    }

    public class Servidor
    {
        private const string NS_SOAP = "http://www.nfevinhedo.com.br/ws.vinhedo/";
        private readonly HttpListener listener = new HttpListener();
        private readonly List<Empresa> empresas = new List<Empresa>();
        private readonly List<Nota> notas = new List<Nota>();
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();

        public Servidor(int porta, string arquivoEmpresas)
        {
            foreach (string linha in File.ReadAllLines(arquivoEmpresas).Where(l => l.Trim() != "" && !l.StartsWith("#")))
            {
                string[] p = linha.Split(';');
                empresas.Add(new Empresa { InscricaoMunicipal = p[0].Trim(), Senha = p[1].Trim(), Token = p[2].Trim(), Atividades = p[3].Trim() });
            }
            listener.Prefixes.Add("http://127.0.0.1:" + porta + "/");
        }

        public static void Main(string[] args)
        {
            new Servidor(int.Parse(args[0]), args[1]).Iniciar();
            Console.WriteLine("Servidor Torvivel em http://127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Iniciar()
        {
            listener.Start();
            new Thread(Atender) { IsBackground = true }.Start();
        }

        public void Parar()
        {
            listener.Close();
        }

        private void Atender()
        {
            while (listener.IsListening)
            {
                HttpListenerContext contexto;
                try { contexto = listener.GetContext(); }
                catch (Exception) { return; }

                string caminho = contexto.Request.Url.AbsolutePath.TrimEnd('/');
                string resposta;
                lock (notas)
                {
                    try
                    {
                        // os bytes do corpo são lidos na codificação que a declaração XML diz
                        var doc = new XmlDocument();
                        doc.Load(contexto.Request.InputStream);
                        resposta = caminho.EndsWith("/Servidor.php")
                            ? Soap(doc)
                            : Xml(caminho.Substring(caminho.LastIndexOf('/') + 1), contexto.Request.Headers["Authorization"], doc);
                    }
                    catch (Exception e)
                    {
                        resposta = Recusa("400", e.Message);
                    }
                }
                byte[] bytes = Encoding.UTF8.GetBytes(resposta);
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.ContentLength64 = bytes.Length;
                contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                contexto.Response.Close();
            }
        }

        // emitir_nfe, consulta_nota e cancelar_nota
        private string Xml(string operacao, string autorizacao, XmlDocument doc)
        {
            if (operacao == "consulta_nota")
            {
                string inscricao = Texto(doc, "inscricaoMunicipal"), codigo = Texto(doc, "codigoVerificacao");
                Nota nota = notas.Find(n => MesmaInscricao(n.Empresa.InscricaoMunicipal, inscricao) && n.CodigoVerificacao == codigo);
                return nota == null
                    ? "<retorno><notaExiste>Nao</notaExiste></retorno>"
                    : "<retorno><notaExiste>Sim</notaExiste><numeroNota>" + nota.Numero + "</numeroNota><codVerificacao>" + nota.CodigoVerificacao + "</codVerificacao></retorno>";
            }

            Empresa empresa = empresas.Find(e => e.InscricaoMunicipal + "-" + e.Token == autorizacao);
            if (empresa == null)
                return Recusa("401", "Token de acesso inválido para a inscrição municipal informada");

            if (operacao == "emitir_nfe")
            {
                if (!MesmaInscricao(empresa.InscricaoMunicipal, Texto(doc, "im")))
                    return Recusa("403", "Inscrição municipal do prestador não confere com o token");
                // uma nota por notaFiscal, cada uma com um só dadosPrestador, dadosTomador, dadosServico e detalheServico
                var notasFiscais = doc.GetElementsByTagName("notaFiscal").OfType<XmlElement>().ToList();
                string repetido = notasFiscais.SelectMany(n => n.ChildNodes.OfType<XmlElement>().GroupBy(e => e.Name).Where(g => g.Count() > 1).Select(g => g.Key)).FirstOrDefault();
                if (repetido != null)
                    return Recusa("400", "Nota fiscal com mais de um " + repetido);
                return Confirmacao(notasFiscais.Select(n => Emitir(empresa, n["dadosPrestador"]?["numeroRps"]?.InnerText)).ToArray());
            }
            if (operacao == "cancelar_nota")
                return Confirmacao(Cancelar(empresa, Texto(doc, "numeroNota")));

            return Recusa("404", "Operação desconhecida: " + operacao);
        }

        // serviço SOAP rpc/encoded: o primeiro elemento do Body é o método e os seus filhos, os parâmetros na ordem
        private string Soap(XmlDocument doc)
        {
            XmlElement chamada = doc.DocumentElement.ChildNodes.OfType<XmlElement>().First(e => e.LocalName == "Body").ChildNodes.OfType<XmlElement>().First();
            string[] p = chamada.ChildNodes.OfType<XmlElement>().Select(e => e.InnerText).ToArray();

            string retorno;
            try
            {
                switch (chamada.LocalName)
                {
                    case "getToken":
                        Empresa empresa = empresas.Find(e => MesmaInscricao(e.InscricaoMunicipal, p[0]) && e.Senha == p[1]);
                        if (empresa == null)
                            throw new InvalidOperationException("Inscrição municipal ou senha inválida");
                        retorno = empresa.Token;
                        break;
                    case "getNextInvoice":
                        retorno = PorToken(p[0]).ProximaNota.ToString();
                        break;
                    case "getActivity":
                        retorno = PorToken(p[0]).Atividades;
                        break;
                    case "setInvoice":
                        var nota = (Dictionary<string, object>)json.DeserializeObject(p[0]);
                        var prestador = (Dictionary<string, object>)nota["dadosPrestador"];
                        retorno = Json(Emitir(PorToken(p[1]), Convert.ToString(prestador["numeroRps"])));
                        break;
                    case "setCancelNfeOnly":
                        var cancelamento = (Dictionary<string, object>)json.DeserializeObject(p[0]);
                        retorno = Json(Cancelar(PorToken(p[1]), Convert.ToString(cancelamento["numeroNota"])));
                        break;
                    default:
                        throw new InvalidOperationException("Método desconhecido: " + chamada.LocalName);
                }
            }
            catch (Exception e)
            {
                retorno = "Erro: " + e.Message;
            }

            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
                   "<SOAP-ENV:Body><ns1:" + chamada.LocalName + "Response xmlns:ns1=\"" + NS_SOAP + "\"><retorno xsi:type=\"xsd:string\">" + SecurityElement.Escape(retorno) +
                   "</retorno></ns1:" + chamada.LocalName + "Response></SOAP-ENV:Body></SOAP-ENV:Envelope>";
        }

        private Nota Emitir(Empresa empresa, string rps)
        {
            if (string.IsNullOrWhiteSpace(rps))
                throw new InvalidOperationException("Número do RPS não informado");
            var nota = new Nota { Empresa = empresa, Numero = empresa.ProximaNota++, Rps = rps.Trim(), CodigoVerificacao = Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper() };
            notas.Add(nota);
            return nota;
        }

        private Nota Cancelar(Empresa empresa, string numero)
        {
            Nota nota = notas.Find(n => n.Empresa == empresa && n.Numero.ToString() == (numero ?? "").Trim());
            if (nota == null)
                throw new InvalidOperationException("Nota " + numero + " não encontrada para o prestador");
            if (nota.Cancelada)
                throw new InvalidOperationException("Nota " + numero + " já está cancelada");
            nota.Cancelada = true;
            return nota;
        }

        private Empresa PorToken(string token)
        {
            Empresa empresa = empresas.Find(e => e.Token == token);
            if (empresa == null)
                throw new InvalidOperationException("Token inválido");
            return empresa;
        }

        private string Confirmacao(params Nota[] notas)
        {
            return "<retorno><statusEmissao>200</statusEmissao>" + string.Concat(notas.Select(nota => "<numeroRps>" + SecurityElement.Escape(nota.Rps) + "</numeroRps><numeroNota>" + nota.Numero +
                   "</numeroNota><codigoVerificacao>" + nota.CodigoVerificacao + "</codigoVerificacao>")) + "</retorno>";
        }

        private string Json(Nota nota)
        {
            return json.Serialize(new Dictionary<string, string> {
                { "numeroNota", nota.Numero.ToString() }, { "numeroRps", nota.Rps },
                { "codigoVerificacao", nota.CodigoVerificacao }, { "situacao", nota.Cancelada ? "Cancelada" : "Emitida" } });
        }

        private static string Recusa(string status, string mensagem)
        {
            return "<retorno><statusEmissao>" + status + "</statusEmissao><messages message=\"" + SecurityElement.Escape(mensagem) + "\"/></retorno>";
        }

        private static string Texto(XmlDocument doc, string elemento)
        {
            XmlNodeList nos = doc.GetElementsByTagName(elemento);
            return nos.Count > 0 ? nos[0].InnerText : null;
        }

        private static bool MesmaInscricao(string a, string b)
        {
            return b != null && a.TrimStart('0') == b.Trim().TrimStart('0');
        }
    }
}
