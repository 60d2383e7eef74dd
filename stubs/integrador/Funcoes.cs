// Substituto da biblioteca Funcoes do integrador NFS-e (o programa que carrega o plug-in):
// os complementos do configurador por empresa vêm do arquivo configurador.txt da pasta de trabalho,
// uma linha "cnpj;campo;valor" por complemento (linhas iniciadas por # são comentários).
using System.IO;

namespace Funcoes
{
    public static class FunGenericas
    {
        public const string Arquivo = "configurador.txt";

        public static string BuscaComplementosConfigurador(string cnpj, string campo)
        {
            if (!File.Exists(Arquivo))
                return "";

            foreach (string linha in File.ReadAllLines(Arquivo))
            {
                string[] partes = linha.Split(new[] { ';' }, 3);
                if (partes.Length == 3 && !linha.StartsWith("#") && partes[0].Trim() == cnpj && partes[1].Trim() == campo)
                    return partes[2].Trim();
            }
            return "";
        }
    }
}
