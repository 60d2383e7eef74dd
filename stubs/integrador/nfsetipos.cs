// Substituto da biblioteca nfsetipos do integrador NFS-e (o programa que carrega o plug-in):
// só os tipos ABRASF e as mensagens "Beltaro" que o plug-in lê, membro a membro, para o XmlSerializer.
using System;
using System.Xml.Serialization;

namespace nfsetipos
{
    public class BeltaroEnviarLoteRpsEnvio
    {
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        public tcComplementoLote ComplementoLote;
        [XmlElement("ComplementoRps")]
        public tcComplementoRps[] ComplementoRps;
    }

    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    public class tcLoteRps
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int QuantidadeRps;
        [XmlArrayItem("Rps")]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    public class tcCpfCnpj
    {
        public string Cnpj;
        public string Cpf;
        [XmlIgnore]
        public string Item { get { return Cnpj ?? Cpf; } }
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        public tcDadosServico Servico;
        public tcDadosTomador Tomador;
        public tcIBSCBS IBSCBS;
    }

    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public DateTime DataEmissao;
    }

    /// <summary>
    /// This stub has only Numero and Tipo, unlike the ABRASF schema's tcIdentificacaoRps, which
    /// also has a Serie element between them.
    /// </summary>
    public class tcIdentificacaoRps
    {
        public string Numero;
        public sbyte Tipo;
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        public string ItemListaServico;
        public string CodigoNbs;
        public string Discriminacao;
    }

    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos;
        public decimal ValorPis;
        public decimal ValorCofins;
        public decimal ValorInss;
        public decimal ValorIr;
        public decimal ValorCsll;
        public decimal Aliquota;
        public decimal DescontoIncondicionado;
    }

    public class tcIBSCBS
    {
        public tcValores valores;
    }

    public class tcValores
    {
        public tcTribIBSCBS trib;
    }

    public class tcTribIBSCBS
    {
        public tcTotalIBSCBS total;
    }

    public class tcTotalIBSCBS
    {
        public tcIBSCBSTot IBSCBSTot;
    }

    public class tcIBSCBSTot
    {
        public tcGIBS gIBS;
        public tcGCBS gCBS;
    }

    public class tcGIBS
    {
        public decimal vIBS;
    }

    public class tcGCBS
    {
        public decimal vCBS;
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
    }

    public class tcContato
    {
        public string Email;
    }

    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        public string Uf;
        public string Cep;
    }

    public class tcComplementoLote
    {
        public tcDadosPrestador DadosPrestador;
        public string NomeMunicipioPrestador;
    }

    public class tcDadosPrestador
    {
        public tcEndereco Endereco;
    }

    public class tcComplementoRps
    {
        public string Observacao;
    }

    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class BeltaroConsultarLoteRpsEnvio
    {
        public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
    }

    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    public class BeltaroConsultarNfseRpsEnvio
    {
        public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
    }

    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    public class BeltaroConsultarNfseEnvio
    {
        public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;
    }

    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
    }

    public class ConsultarNfseFaixaEnvioFaixa
    {
        public string NumeroNfseInicial;
        public string NumeroNfseFinal;
    }

    public class BeltaroCancelarNfseEnvio
    {
        public CancelarNfseEnvio CancelarNfseEnvio;
    }

    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
        public sbyte CodigoCancelamento;
    }

    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }
}
