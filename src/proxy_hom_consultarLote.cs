// Proxy SOAP do serviço ConsultarLoteRps do município (document/literal), gerado a partir do WSDL.
// A ListaNfse da resposta é a mesma do proxy_recepcionarLoteSincrono.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using proxy_recepcionarLoteSincrono;

namespace proxy_hom_consultarLote
{
    /// <summary>
    /// Url must be set before Execute. A SOAP fault surfaces as SoapException and a transport
    /// failure as WebException.
    /// </summary>
    [WebServiceBinding(Name = "ConsultarLoteRpsSoapBinding", Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarLoteRps : SoapHttpClientProtocol
    {
        /// <summary>
        /// With the wrapped, literal style, the two parameters travel as children of an Execute
        /// element in the abrasf namespace. The SOAPAction header is "ConsultarLoteRps.Execute".
        /// </summary>
        [SoapDocumentMethod("ConsultarLoteRps.Execute", RequestNamespace = "http://www.abrasf.org.br/nfse.xsd", ResponseNamespace = "http://www.abrasf.org.br/nfse.xsd", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("ConsultarLoteRpsResposta")]
        public ConsultarLoteRpsResposta Execute(ref cabecalho cabecalho, ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio)
        {
            // Invoke returns the return value first, followed by each ref or out parameter in
            // declaration order.
            object[] results = Invoke("Execute", new object[] { cabecalho, ConsultarLoteRpsEnvio });
            // Index 1 is the cabecalho sent back by the service, which replaces the caller's
            // cabecalho through ref.
            cabecalho = (cabecalho)results[1];
            return (ConsultarLoteRpsResposta)results[0];
        }
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class cabecalho
    {
        /// <summary>
        /// versaoDados is a child element, while Versao below is written as an attribute of
        /// cabecalho.
        /// </summary>
        public string versaoDados;
        [XmlAttribute]
        public string Versao;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPessoaEmpresa Prestador;
        /// <summary>
        /// Protocolo is the receipt number the service returned when the lot was received. It is
        /// sent here as plain text.
        /// </summary>
        public string Protocolo;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", AnonymousType = true)]
    public class tcIdentificacaoPessoaEmpresa
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", AnonymousType = true)]
    public class tcCpfCnpj
    {
        /// <summary>
        /// Cnpj and Cpf are separate strings. A null one is left out of the XML, so exactly one of
        /// them should be set.
        /// </summary>
        public string Cnpj;
        public string Cpf;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarLoteRpsResposta
    {
        /// <summary>
        /// If the response has no Situacao element, it stays 0.
        /// </summary>
        public sbyte Situacao;
        /// <summary>
        /// ListaNfse reuses the proxy_recepcionarLoteSincrono classes, so the invoices read here
        /// have the same shape as those from the synchronous send.
        /// </summary>
        public EnviarLoteRpsSincronoRespostaListaNfse ListaNfse;
        [XmlArrayItem("MensagemRetorno")]
        public tcMensagemRetorno[] ListaMensagemRetorno;
        /// <summary>
        /// Both lists name their items MensagemRetorno, but lot messages deserialize into
        /// tcMensagemRetornoLote, which has no Correcao field.
        /// </summary>
        [XmlArrayItem("MensagemRetorno")]
        public tcMensagemRetornoLote[] ListaMensagemRetornoLote;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcMensagemRetorno
    {
        public string Codigo;
        public string Mensagem;
        public string Correcao;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcMensagemRetornoLote
    {
        public string Codigo;
        public string Mensagem;
    }
}
