// Tipo do serviço RecepcionarLoteRps (assíncrono) do município, gerado a partir do WSDL: só a mensagem de retorno.
using System.Xml.Serialization;

namespace proxy_hom_recepcionarLote
{
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class tcMensagemRetorno
    {
        public string Codigo;
        public string Mensagem;
        public string Correcao;
    }
}
