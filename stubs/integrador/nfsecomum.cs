// Substituto da biblioteca nfsecomum do integrador NFS-e (o programa que carrega o plug-in):
// só Log.WriteLine e Rotinas.OperacaoNaoImplementada, que o plug-in chama.
using System;
using System.IO;

namespace nfsecomum
{
    public static class Log
    {
        public const string Arquivo = "integrador.log";
        private static readonly object trava = new object();

        public static void WriteLine(string texto)
        {
            lock (trava)
            {
                File.AppendAllText(Arquivo, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + texto + Environment.NewLine);
            }
        }
    }

    public static class Rotinas
    {
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<" + operacao + "Resposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E999</Codigo>" +
                   "<Mensagem>Operação " + operacao + " não implementada para este município</Mensagem>" +
                   "<Correcao>Utilize outra operação disponível para o município</Correcao></MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
        }
    }
}
