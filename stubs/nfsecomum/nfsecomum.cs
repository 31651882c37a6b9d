// SUBSTITUTO: biblioteca nfsecomum do programa hospedeiro, que carrega este plug-in e não pode ser obtido aqui.
// Só os membros que o plug-in usa: a interface do plug-in, o log, a assinatura do XML e a resposta de operação não implementada.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using nfsetipos;

namespace nfsecomum
{
    public interface IPluginSolucao
    {
        void Versao(ref string versao);
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
        void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }

    public static class Log
    {
        public const string ARQUIVO = "nfse.log";
        private static readonly object trava = new object();

        // acrescenta a linha, com data e hora, ao arquivo de log da pasta de trabalho
        public static void WriteLine(string linha)
        {
            lock (trava)
            {
                File.AppendAllText(ARQUIVO, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + linha + Environment.NewLine);
            }
        }
    }

    public static class AssinadorXml
    {
        // assina (envelopada, RSA-SHA1, C14N) cada elemento de nome "tag"; a assinatura vai para o pai do elemento
        public static void AssinaXML(X509Certificate2 certificado, string tag, string atributoId, string tagPai, ref XmlDocument documento)
        {
            XmlNodeList elementos = documento.GetElementsByTagName(tag);
            XmlElement[] lista = new XmlElement[elementos.Count];
            for (int i = 0; i < lista.Length; i++)
            {
                lista[i] = (XmlElement)elementos[i];
            }
            foreach (XmlElement elemento in lista)
            {
                SignedXml assinatura = new AssinaturaPorAtributo(documento, atributoId);
                assinatura.SigningKey = certificado.PrivateKey;
                assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                assinatura.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
                Reference referencia = new Reference(atributoId == null ? "" : "#" + elemento.GetAttribute(atributoId));
                referencia.DigestMethod = SignedXml.XmlDsigSHA1Url;
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());
                assinatura.AddReference(referencia);
                assinatura.KeyInfo = new KeyInfo();
                assinatura.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
                assinatura.ComputeSignature();
                elemento.ParentNode.AppendChild(documento.ImportNode(assinatura.GetXml(), true));
            }
        }

        // os Ids são números de RPS, que a busca de Id do SignedXml recusa: busca o elemento pelo atributo
        private class AssinaturaPorAtributo : SignedXml
        {
            private readonly string atributoId;

            public AssinaturaPorAtributo(XmlDocument documento, string atributoId) : base(documento)
            {
                this.atributoId = atributoId;
            }

            public override XmlElement GetIdElement(XmlDocument documento, string id)
            {
                return (XmlElement)documento.SelectSingleNode("//*[@" + atributoId + "='" + id + "']");
            }
        }
    }

    public static class Rotinas
    {
        // resposta, para o hospedeiro, de uma operação que o município não oferece
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<" + operacao + "Resposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno>"
                + "<Codigo>E999</Codigo><Mensagem>Operação " + operacao + " não implementada para este município</Mensagem>"
                + "</MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
        }
    }
}
