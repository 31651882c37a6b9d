// Proxy SOAP do serviço RecepcionarLoteRpsSincrono do município (document/literal), gerado a partir do WSDL.
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace proxy_recepcionarLoteSincrono
{
    /// <summary>
    /// Url must be set before Execute. A SOAP fault throws SoapException, and an HTTP failure
    /// throws WebException.
    /// </summary>
    [WebServiceBinding(Name = "RecepcionarLoteRpsSincronoSoapBinding", Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class RecepcionarLoteRpsSincrono : SoapHttpClientProtocol
    {
        /// <summary>
        /// The request goes out as an Execute element wrapping cabecalho and the envelope, with
        /// SOAPAction "RecepcionarLoteRpsSincrono.Execute".
        /// </summary>
        [SoapDocumentMethod("RecepcionarLoteRpsSincrono.Execute", RequestNamespace = "http://www.abrasf.org.br/nfse.xsd", ResponseNamespace = "http://www.abrasf.org.br/nfse.xsd", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("EnviarLoteRpsSincronoResposta")]
        public EnviarLoteRpsSincronoResposta Execute(ref cabecalho cabecalho, EnviarLoteRpsSincronoEnvio EnviarLoteRpsSincronoEnvio)
        {
            // results[0] is the return value and results[1] is the ref cabecalho, in parameter
            // order.
            object[] results = Invoke("Execute", new object[] { cabecalho, EnviarLoteRpsSincronoEnvio });
            // The caller's cabecalho is replaced by the one the service returned.
            cabecalho = (cabecalho)results[1];
            return (EnviarLoteRpsSincronoResposta)results[0];
        }
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class cabecalho
    {
        public string versaoDados;
        [XmlAttribute]
        public string Versao;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class EnviarLoteRpsSincronoEnvio
    {
        /// <summary>
        /// Fields are serialized in declaration order, so LoteRps comes before the Signature below.
        /// </summary>
        public tcLoteRps LoteRps;
        /// <summary>
        /// Any ds:Signature child is read into this XmlElement, or written from it, unchanged. A
        /// signature built beforehand therefore passes through as it is, and a null value writes
        /// nothing.
        /// </summary>
        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcLoteRps
    {
        /// <summary>
        /// NumeroLote is a long: leading zeros are lost, so "0012" goes out as 12.
        /// </summary>
        public long NumeroLote;
        /// <summary>
        /// The element is named Cnpj even though it holds a tcCpfCnpj, so the XML nests a Cnpj or
        /// Cpf element inside Cnpj.
        /// </summary>
        public tcCpfCnpj Cnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// QuantidadeRps is a short, so at most 32767. It is not compared with the length of
        /// ListaRps here.
        /// </summary>
        public short QuantidadeRps;
        [XmlArrayItem("Rps")]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcCpfCnpj
    {
        /// <summary>
        /// Any null document string is omitted on output, so only the one that is set appears.
        /// </summary>
        public string Cnpj;
        public string Cpf;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
        /// <summary>
        /// Each Rps carries its own signature, written after InfDeclaracaoPrestacaoServico.
        /// </summary>
        [XmlAnyElement("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
        public XmlElement Signature;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        /// <summary>
        /// Competencia is a string, so it is sent exactly as given, with no date formatting.
        /// </summary>
        public string Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPessoaEmpresa Prestador;
        /// <summary>
        /// The element is named TomadorServico.
        /// </summary>
        public tcDadosTomador TomadorServico;
        /// <summary>
        /// Intermediario is a reference field, so leaving it null drops the element.
        /// </summary>
        public tcIdentificacaoPessoaEmpresa Intermediario;
        /// <summary>
        /// These three sbyte fields have no Specified flag and are always written, as 0 when not
        /// set.
        /// </summary>
        public sbyte RegimeEspecialTributacao;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivoFiscal;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        /// <summary>
        /// DataEmissao is a string here and is not parsed. In tcInfNfse it is a DateTime.
        /// </summary>
        public string DataEmissao;
        public sbyte Status;
        /// <summary>
        /// RpsSubstituido is omitted when null, so it only appears for a replacement RPS.
        /// </summary>
        public tcIdentificacaoRps RpsSubstituido;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoRps
    {
        public long Numero;
        public string Serie;
        public sbyte Tipo;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        public sbyte ResponsavelRetencao;
        /// <summary>
        /// Under the Specified convention, ResponsavelRetencao is written only when this flag is
        /// true. On read, the flag is set true when the element is present.
        /// </summary>
        [XmlIgnore]
        public bool ResponsavelRetencaoSpecified;
        public string ItemListaServico;
        public string CodigoCnae;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        /// <summary>
        /// CodigoMunicipio and MunicipioIncidencia are ints with no Specified flag, so they are
        /// always sent, as 0 when unset.
        /// </summary>
        public int CodigoMunicipio;
        public string CodigoPais;
        public sbyte ExigibilidadeISS;
        public int MunicipioIncidencia;
        public string NumeroProcesso;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcValoresDeclaracaoServico
    {
        /// <summary>
        /// The values are doubles, written in round-trip form with no rounding to cents. For
        /// example, 0.1 + 0.2 goes out as 0.30000000000000004. All twelve are always written, as 0
        /// when unset.
        /// </summary>
        public double ValorServicos;
        public double ValorDeducoes;
        public double ValorPis;
        public double ValorCofins;
        public double ValorInss;
        public double ValorIr;
        public double ValorCsll;
        public double OutrasRetencoes;
        public double ValorIss;
        public double Aliquota;
        public double DescontoIncondicionado;
        public double DescontoCondicionado;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoPessoaEmpresa
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcDadosTomador
    {
        /// <summary>
        /// The taker's identification reuses the provider's type: a CpfCnpj element plus
        /// InscricaoMunicipal.
        /// </summary>
        public tcIdentificacaoPessoaEmpresa IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        public string Uf;
        /// <summary>
        /// Cep is an int. A leading zero is lost, so 01234567 goes out as 1234567, and reading a
        /// value with a hyphen fails.
        /// </summary>
        public int Cep;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class EnviarLoteRpsSincronoResposta
    {
        public long NumeroLote;
        /// <summary>
        /// DateTime is parsed as xs:dateTime. An unparsable value makes the whole response fail to
        /// deserialize, and a missing one leaves MinValue.
        /// </summary>
        public DateTime DataRecebimento;
        public string Protocolo;
        public EnviarLoteRpsSincronoRespostaListaNfse ListaNfse;
        [XmlArrayItem("MensagemRetorno")]
        public tcMensagemRetorno[] ListaMensagemRetorno;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class EnviarLoteRpsSincronoRespostaListaNfse
    {
        /// <summary>
        /// With XmlElement on an array, each CompNfse sits directly inside ListaNfse, with no extra
        /// wrapper element.
        /// </summary>
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcCompNfse
    {
        public tcNfse Nfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcNfse
    {
        public tcInfNfse InfNfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfNfse
    {
        public long Numero;
        public string CodigoVerificacao;
        /// <summary>
        /// DataEmissao is parsed as a DateTime here, unlike the string in tcInfRps, so a malformed
        /// date in a returned invoice throws.
        /// </summary>
        public DateTime DataEmissao;
        public tcValoresNfse ValoresNfse;
        public double ValorCredito;
        public tcDadosPrestador PrestadorServico;
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
        /// <summary>
        /// The returned invoice embeds the request's declaration type, including that RPS's
        /// Signature element.
        /// </summary>
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcValoresNfse
    {
        public double BaseCalculo;
        public double Aliquota;
        public double ValorIss;
        public double ValorLiquidoNfse;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcDadosPrestador
    {
        /// <summary>
        /// Only Endereco is mapped. XmlSerializer skips any other child of PrestadorServico.
        /// </summary>
        public tcEndereco Endereco;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoOrgaoGerador
    {
        /// <summary>
        /// If the response leaves out CodigoMunicipio, it is read as 0.
        /// </summary>
        public int CodigoMunicipio;
        public string Uf;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcMensagemRetorno
    {
        /// <summary>
        /// A service message holds Codigo and Mensagem, plus an optional Correcao, which stays null
        /// when the element is absent.
        /// </summary>
        public string Codigo;
        public string Mensagem;
        public string Correcao;
    }
}
