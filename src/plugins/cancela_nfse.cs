using System.Xml.Serialization;

// Mensagem de cancelamento (cancelar_nota) do web service Torvivel online
namespace cancela_nfse
{
    public class nfe
    {
        [XmlElement("cancelaNota")]
        public nfeCancelaNota[] Items;
    }

    public class nfeCancelaNota
    {
        public string numeroNota;
        public string codigoMotivo;
    }
}
