// Faz a parte do programa hospedeiro: carrega o plug-in por IPluginSolucao, lê o XML de entrada da operação,
// chama a operação com a URL do web service (e, se dado, o certificado .pfx para assinar) e mostra a resposta.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;

namespace example
{
    /// <summary>
    /// Console host for the plugin. The first argument picks the operation. For operations that
    /// send XML, the second argument is the input file, the third is the service URL, and the
    /// fourth and fifth are a .pfx path and its password.
    /// </summary>
    public static class Program
    {
        // uso: example.exe <operação> [entrada.xml url [certificado.pfx senha]]
        public static void Main(string[] args)
        {
            // The DLL is looked up next to the executable, not in the working directory. If
            // CreateInstance cannot find the type name it returns null, and the cast lets null
            // through, so the first plugin call throws NullReferenceException.
            string caminho = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugin_torvevia.dll");
            IPluginSolucao plugin = (IPluginSolucao)Assembly.LoadFrom(caminho).CreateInstance("plugins.plugin_torvevia");
            string resposta = "";
            string homologacao = "";
            // Only the XML operations read args[1] and args[2]. "versao" and "urls" run with a
            // single argument and an empty URL.
            string url = args.Length > 2 ? args[2] : "";
            // The certificate is loaded only when both the path and the password are given (five
            // or more arguments). With four arguments, or fewer, null goes to the plugin.
            X509Certificate2 certificado = args.Length > 4 ? new X509Certificate2(args[3], args[4]) : null;
            // With no arguments at all, args[0] throws IndexOutOfRangeException. An unknown
            // operation matches no case, so an empty line is printed.
            switch (args[0])
            {
                case "versao":
                    plugin.Versao(ref resposta);
                    break;
                case "urls":
                    plugin.RetornaURLs(ref resposta, ref homologacao);
                    // For example, "a" and "b" print as two lines: produção: "a" and homologação:
                    // "b".
                    resposta = "produção: \"" + resposta + "\"\nhomologação: \"" + homologacao + "\"";
                    break;
                case "enviar":
                    plugin.BeltaroEnviarLoteRps(Le<BeltaroEnviarLoteRpsEnvio>(args[1]), url, certificado, ref resposta);
                    break;
                case "enviarsincrono":
                    // This call passes 1 for the interface's tentativas parameter and 0 for
                    // intervalo.
                    plugin.BeltaroEnviarLoteRpsSincrono(Le<BeltaroEnviarLoteRpsEnvio>(args[1]), url, certificado, 1, 0, ref resposta);
                    break;
                case "consultarlote":
                    plugin.BeltaroConsultarLoteRps(Le<BeltaroConsultarLoteRpsEnvio>(args[1]), url, certificado, ref resposta);
                    break;
                case "consultarnfserps":
                    plugin.BeltaroConsultarNfseRps(Le<BeltaroConsultarNfseRpsEnvio>(args[1]), url, certificado, ref resposta);
                    break;
                case "consultarnfse":
                    plugin.BeltaroConsultarNfse(Le<BeltaroConsultarNfseEnvio>(args[1]), url, certificado, ref resposta);
                    break;
                case "cancelar":
                    plugin.BeltaroCancelarNfse(Le<BeltaroCancelarNfseEnvio>(args[1]), url, certificado, ref resposta);
                    break;
            }
            Console.WriteLine(resposta);
        }

        /// <summary>
        /// The file's root element must match T's XmlRoot name and namespace, or Deserialize throws
        /// InvalidOperationException. The using block closes the file even when it throws.
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            using (FileStream entrada = File.OpenRead(arquivo))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(entrada);
            }
        }
    }
}
