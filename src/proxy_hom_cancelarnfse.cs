// Tipos do serviço CancelarNfse do município, gerados a partir do WSDL (o município não oferece o cancelamento: sem cliente).
using System;
using System.Xml.Serialization;

namespace proxy_hom_cancelarnfse
{
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
        /// <summary>
        /// CodigoCancelamento is a free string here, so any text is written without checks.
        /// </summary>
        public string CodigoCancelamento;
        /// <summary>
        /// Id is written as an attribute of InfPedidoCancelamento, not as a child element.
        /// </summary>
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcIdentificacaoNfse
    {
        /// <summary>
        /// Numero is a long. Reading a value with non-digit text fails, and writing drops leading
        /// zeros, so "007" goes out as 7.
        /// </summary>
        public long Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// CodigoMunicipio has no Specified flag, so it is always written, as 0 when unset.
        /// </summary>
        public int CodigoMunicipio;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcCpfCnpj
    {
        /// <summary>
        /// This type holds only Cnpj, so a CPF cannot be expressed in a cancellation
        /// identification.
        /// </summary>
        public string Cnpj;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class CancelarNfseResposta
    {
        /// <summary>
        /// The array is wrapped in a ListaMensagemRetorno element, with each item named
        /// MensagemRetorno. A null array writes no wrapper.
        /// </summary>
        [XmlArrayItem("MensagemRetorno")]
        public tcMensagemRetorno[] ListaMensagemRetorno;
        public tcCancelamentoNfse RetCancelamento;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcCancelamentoNfse
    {
        public tcConfirmacaoCancelamento Confirmacao;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcConfirmacaoCancelamento
    {
        public tcPedidoCancelamento Pedido;
        /// <summary>
        /// DataHora is always serialized. If the response leaves it out, it stays at
        /// DateTime.MinValue.
        /// </summary>
        public DateTime DataHora;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcMensagemRetorno
    {
        public string Codigo;
        public string Mensagem;
        public string Correcao;
    }
}
