/*
 * Describes the emission message as XmlSerializer types. The nfe root holds notaFiscal elements,
 * each with provider, taker, service-location and service-detail sections. The detail section
 * holds repeated item elements and then the deduction, tax and notes values. Every value is a
 * string, so whoever fills these objects decides how dates and amounts are formatted.
 */
using System.Xml.Serialization;

// Mensagem de emissão (emitir_nfe) do web service Torvivel online
namespace torvivel_online_sylavio
{
    public class nfe
    {
        /// <summary>
        /// XmlElement on the array makes each note a direct notaFiscal child of nfe with no
        /// wrapping element. A null array writes none.
        /// </summary>
        [XmlElement("notaFiscal")]
        public nfeNotaFiscal[] Items;
    }

    public class nfeNotaFiscal
    {
        /// <summary>
        /// Each section is an array, so a note may hold several sections of one kind in the XML,
        /// written as sibling elements.
        /// </summary>
        [XmlElement("dadosPrestador")]
        public nfeNotaFiscalDadosPrestador[] dadosPrestador;
        [XmlElement("dadosTomador")]
        public nfeNotaFiscalDadosTomador[] dadosTomador;
        [XmlElement("dadosServico")]
        public nfeNotaFiscalDadosServico[] dadosServico;
        [XmlElement("detalheServico")]
        public nfeNotaFiscalDetalheServico[] detalheServico;
    }

    public class nfeNotaFiscalDadosPrestador
    {
        public string im;
        public string numeroRps;
        public string loteRps;
        public string dataEmissao;
    }

    public class nfeNotaFiscalDadosTomador
    {
        public string tipoDoc;
        public string documento;
        public string ie;
        public string nomeTomador;
        public string logradouro;
        public string numero;
        public string complemento;
        public string bairro;
        public string cidade;
        public string uf;
        public string cep;
        public string pais;
        public string email;
        public string aoConsumidor;
    }

    public class nfeNotaFiscalDadosServico
    {
        public string logradouro;
        public string numero;
        public string complemento;
        public string bairro;
        public string cidade;
        public string uf;
        public string cep;
        public string pais;
    }

    public class nfeNotaFiscalDetalheServico
    {
        /// <summary>
        /// XmlSerializer writes fields in declaration order, so the items come before the totals.
        /// </summary>
        [XmlElement("item")]
        public nfeNotaFiscalDetalheServicoItem[] item;
        public string deducaoMaterial;
        public string descontoIncondicional;
        public string issRetido;
        public string inss;
        public string ir;
        public string csll;
        public string pisPasep;
        public string cofins;
        public string ibs;
        public string cbs;
        public string obs;
    }

    public class nfeNotaFiscalDetalheServicoItem
    {
        public string codigo;
        public string nbs;
        public string descricao;
        public string aliquota;
        public string valor;
    }
}
