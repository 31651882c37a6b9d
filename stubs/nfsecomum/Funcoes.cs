// SUBSTITUTO: funções genéricas (Funcoes) do programa hospedeiro, que carrega este plug-in e não pode ser obtido aqui.
using System.Text;
using System.Xml;

namespace Funcoes
{
    public static class FunGenericas
    {
        private const string NAMESPACE = "http://www.abrasf.org.br/nfse.xsd";

        // número da NFS-e como a prefeitura o escreve: sem os zeros à esquerda nem o que não for dígito
        public static string retornaNumeroNfse(string numero)
        {
            StringBuilder digitos = new StringBuilder();
            foreach (char c in numero)
            {
                if (char.IsDigit(c))
                {
                    digitos.Append(c);
                }
            }
            return digitos.ToString().TrimStart('0');
        }

        // monta o CompNfse a partir do tcInfNfse serializado; sem Prestador na declaração, usa o cnpj do lote
        public static string MontaCompNfse(string xmlInfNfse, string cnpj)
        {
            XmlDocument documento = new XmlDocument();
            documento.LoadXml(xmlInfNfse.Replace("<tcInfNfse", "<InfNfse").Replace("</tcInfNfse>", "</InfNfse>"));
            XmlElement declaracao = documento.DocumentElement["DeclaracaoPrestacaoServico", NAMESPACE];
            declaracao = declaracao == null ? null : declaracao["InfDeclaracaoPrestacaoServico", NAMESPACE];
            if (declaracao != null && declaracao["Prestador", NAMESPACE] == null)
            {
                XmlElement prestador = documento.CreateElement("Prestador", NAMESPACE);
                prestador.AppendChild(documento.CreateElement("CpfCnpj", NAMESPACE))
                    .AppendChild(documento.CreateElement("Cnpj", NAMESPACE)).InnerText = cnpj;
                declaracao.InsertAfter(prestador, declaracao["Servico", NAMESPACE]);
            }
            return "<CompNfse><Nfse versao=\"2.00\">" + documento.DocumentElement.OuterXml + "</Nfse></CompNfse>";
        }
    }
}
