// Mensagem de consulta (consulta_nota) do web service Torvivel online
namespace consulta_nfse
{
    public class consulta
    {
        public string inscricaoMunicipal;
        public string codigoVerificacao;
    }
}
