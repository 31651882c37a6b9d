/*
 * Converts NFS-e requests from the common nfsetipos types into the generated SOAP proxy types,
 * calls the municipal web service, and converts each reply back into common types serialized as an
 * XML string returned through a ref parameter. Sending a lote goes through several steps: convert,
 * serialize, patch in Id attributes, sign, deserialize, then call Execute on the synchronous
 * reception proxy. Each reply to a send is also written as a control file under lotes/<CpfCnpj>/,
 * named Serie.Numero of the first RPS and, on success, also named by the NFSe number. The consult
 * methods look for those control files first. Lote consults fall back to the web service, while
 * NFSe consults only ever read files. Before each service call the code sets the process-wide
 * ServicePointManager protocol, Expect100Continue and certificate callback.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using Funcoes;
using nfsecomum;
using nfsetipos;

namespace plugins
{
    /// <summary>
    /// Plugin entry points called through IPluginSolucao; every public Beltaro method takes a
    /// converted request plus URL and certificate and hands its answer back as an XML string
    /// through the ref resposta parameter.
    /// </summary>
    public class plugin_torvevia : IPluginSolucao
    {
        /// <summary>
        /// Value handed to the host by Versao; VERSAO below is only written into log lines.
        /// </summary>
        private const string VERSAONOVA = "4";
        
        /// <summary>
        /// Appended to the first log line of every entry point, so each log block shows which build
        /// of the plugin ran.
        /// </summary>
        private const string VERSAO = "v4 08/02/2022";
        /// <summary>
        /// Default xmlns of the ConsultarLoteRpsResposta wrapper that ConverteEnviarLoteRpsResposta
        /// writes into success control files.
        /// </summary>
        private const string NAMESPACE = "http://www.abrasf.org.br/nfse.xsd";

        /// <summary>
        /// Reports VERSAONOVA to the host through the ref argument.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Production is returned as an empty string, so a host that picks production gets no base
        /// URL from here. The homologation base ends with "/", and the entry points append
        /// operation names to it.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = ""; // produção não definida
            homologacao = "https://siapsistemas.com.br/rpsstmhomologa/servlet/";
        }

        /// <summary>
        /// True only when caminho resolves to a location strictly below the "lotes" folder, which
        /// is itself resolved against the process's current directory. Control files are read and
        /// written only when this check passes.
        /// </summary>
        private static bool DentroDeLotes(string caminho)
        {
            // Exactly one trailing separator is forced, so a sibling folder such as "lotes2" does
            // not pass the prefix test. A path equal to the folder itself also fails, because it
            // lacks the trailing separator.
            string pastaLotes = Path.GetFullPath("lotes").TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." segments before the comparison. For example, a CpfCnpj of
            // "..\x" gives lotes\..\x, which resolves outside the folder and returns false. Letter
            // case is ignored.
            return Path.GetFullPath(caminho).StartsWith(pastaLotes, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Registered as the global ServicePointManager callback, so it decides server certificate
        /// acceptance for every later ServicePointManager connection in the process, not only this
        /// plugin's. It accepts only when the chain and name checks report no errors.
        /// </summary>
        private static bool ValidaCertificado(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            nfsecomum.Log.WriteLine("Validando certificado: " + certificate.GetName());

            return sslPolicyErrors == SslPolicyErrors.None;
        }

        #region Plugin Pattern
        /// <summary>
        /// Equivalente a BeltaroEnviarLoteRps
        /// Envia o lote de RPS (Recibo Provisório de Serviço) para a prefeitura
        /// convertendo de ENVIOLOTERPS, do tipo EnviarLoteRpsEnvio,
        /// para os parâmetros de entrada do método Execute, gerados pelo Wsdl2CSharp.
        /// Converte também a resposta. 
        /// IMPLEMENTAÇÃO OBRIGATÓRIA
        /// </summary>
        /// <param name="envio">Estrutura do lote a ser convertida</param >
        /// <param name="url">URL do webservice</param >
        /// <param name="certificado">Certificado digital obtido a partir do windows</param >
        /// <param name="resposta">Estrutura de resposta devidamente preenchida</param >
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // The conversion takes both the inner EnviarLoteRpsEnvio and the whole envio, because
            // the latter's ComplementoServicos supplies country codes per RPS index.
            nfsecomum.Log.WriteLine("plugin_torvevia BeltaroEnviarLoteRps " + VERSAO);
            
            // PROXY /////////////////////////////////////////////////////////////////////////////////
            proxy_recepcionarLoteSincrono.EnviarLoteRpsSincronoEnvio enviarLoteRpsEnvio = 
                ConverteEnviarLoteRpsEnvio(envio.EnviarLoteRpsEnvio, envio);
            // PROXY /////////////////////////////////////////////////////////////////////////////////

            // NÃO ALTERAR //////////////////////////////////////////////////////////////
            Stream ms = new MemoryStream(512000);
            // xs is kept in this variable and reused to deserialize the signed document, so it
            // must remain the EnviarLoteRpsSincronoEnvio serializer until that point.
            XmlSerializer xs = new XmlSerializer(typeof(proxy_recepcionarLoteSincrono.EnviarLoteRpsSincronoEnvio));
            xs.Serialize(ms, enviarLoteRpsEnvio);
            // Rewinds the stream so the following Read starts at the first serialized byte; Length
            // is the full document size.
            ms.Seek(0, SeekOrigin.Begin);
            Byte[] fluxoXml = new byte[ms.Length];
            // On a MemoryStream a single Read returns all remaining bytes, so fluxoXml holds the
            // whole serialized document.
            ms.Read(fluxoXml, 0, (int)ms.Length);
            string strXmlprov = Encoding.UTF8.GetString(fluxoXml);
            // Replace hits every matching opening tag, and the Id value always comes from
            // ListaRps[0]. For RPS number 15 the tag becomes <InfDeclaracaoPrestacaoServico
            // Id="15">. The match needs the tag exactly as the serializer wrote it, with no
            // attributes; otherwise the string is left unchanged.
            strXmlprov = strXmlprov.Replace("<InfDeclaracaoPrestacaoServico>", "<InfDeclaracaoPrestacaoServico Id=\"" + enviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero + "\">");
            // The search text is " <Rps>" followed directly by the first ComplementoRps number.
            // When it is found, the tag and that number text are replaced by an Rps tag whose Id
            // concatenates NumeroLote and the RPS number; for example, lote 7 and RPS 15 give
            // Id="715". When it is not found, nothing changes.
            strXmlprov = strXmlprov.Replace(" <Rps>" + envio.ComplementoRps[0].IdentificacaoRps.Numero, "<Rps Id=\"" + enviarLoteRpsEnvio.LoteRps.NumeroLote + enviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero + "\">");
            // NÃO ALTERAR //////////////////////////////////////////////////////////////

            // na omissão do responsável, o XML não deverá conter a TAG <ResponsavelRetencao>
            strXmlprov = strXmlprov.Replace("<ResponsavelRetencao>0</ResponsavelRetencao>", "");

            // Logged after the text patches and before signing, so this shows the exact text
            // handed to the signer.
            nfsecomum.Log.WriteLine("ENVIO convertido" + "\r\n" + strXmlprov);

            // DADOS DA REQUISICAO /////////////////////////////////////////////////////
            System.Xml.XmlDocument xmldoc;

            // The signer works on a DOM, so the patched string is parsed here; malformed text from
            // the replacements throws at LoadXml before any network call.
            xmldoc = new XmlDocument();
            xmldoc.LoadXml(strXmlprov);
            // Without a certificate the document is sent unsigned, but it still goes through the
            // same parse, deserialize and send path.
            if (certificado != null)
            {
                // Only logged; the certificate's version and expiry do not stop the send.
                Log.WriteLine("certificado versao: " + certificado.Version.ToString());
                Log.WriteLine("certificado expira: " + certificado.GetExpirationDateString());
                // A assinatura deve ficar dentro da TAG InfDeclaracaoPrestacaoServico
                AssinadorXml.AssinaXML(certificado, "InfDeclaracaoPrestacaoServico", "Id", null, ref xmldoc);

                // A assinatura deve ficar dentro da TAG LoteRps
                AssinadorXml.AssinaXML(certificado, "LoteRps", null, null, ref xmldoc);
            }
            // OuterXml is taken only for the log. The request object is rebuilt from xmldoc itself
            // through XmlNodeReader, so what Execute sends is what the proxy types can map back
            // from the signed DOM.
            strXmlprov = xmldoc.OuterXml;
            // After this log the DOM is turned back into a new proxy request object, and that
            // object, not the one built by ConverteEnviarLoteRpsEnvio, is passed to Execute.
            nfsecomum.Log.WriteLine("ENVIO assinado" + "\r\n" + strXmlprov);
            // vai ao web service o XML acima, com as assinaturas e sem as TAGs retiradas
            enviarLoteRpsEnvio = (proxy_recepcionarLoteSincrono.EnviarLoteRpsSincronoEnvio)xs.Deserialize(new XmlNodeReader(xmldoc));
            // DADOS DA REQUISICAO /////////////////////////////////////////////////////

            // PROXY /////////////////////////////////////////////////////////////////////////////////
            proxy_recepcionarLoteSincrono.RecepcionarLoteRpsSincrono proxyenvio = new proxy_recepcionarLoteSincrono.RecepcionarLoteRpsSincrono();

            // Makes sure there is a trailing slash, so the operation name becomes a new path
            // segment: a base ending in "servlet" becomes "servlet/arecepcionarloterpssincrono"
            // instead of "servletarecepcionarloterpssincrono".
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            
            // Operation path for the synchronous lote reception, appended to the caller's base
            // URL.
            proxyenvio.Url = url + "arecepcionarloterpssincrono";

            // The full URL is logged so the endpoint actually used can be matched to the request
            // and reply logs.
            nfsecomum.Log.WriteLine("URL: " + proxyenvio.Url);

            ///////////////////////////////////////////////////////////////////
            // PROXY QUANDO USANDO CERTIFICADO DIGITAL

            System.Net.ServicePointManager.Expect100Continue = false;
            // The allowed protocols are a process-wide setting that every call here overwrites, so
            // they affect all later ServicePointManager connections and not just this proxy.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; // equivalente a Protocols="Tls1, Ssl3" em app.config e web.config
            // Replaces any callback installed earlier in the process with ValidaCertificado.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;

            // The client certificate is attached only for https URLs; with an http base the
            // request goes without it even when one was supplied, though the XML may still be
            // signed.
            if (url.StartsWith("https"))
            {
                if (certificado != null)
                    proxyenvio.ClientCertificates.Add(certificado);
            }
            // PROXY QUANDO USANDO CERTIFICADO DIGITAL
            ///////////////////////////////////////////////////////////////////

            proxy_recepcionarLoteSincrono.cabecalho cab = new proxy_recepcionarLoteSincrono.cabecalho();
            // The same header pair is sent by the lote consult; both fields are plain strings that
            // the service receives as they stand.
            cab.Versao = "1.0";
            cab.versaoDados = "2.03";
            // cab is passed by ref, so the proxy may overwrite it; it is not read again after the
            // call. A SOAP fault or network failure throws out of this method before any control
            // file is written.
            proxy_recepcionarLoteSincrono.EnviarLoteRpsSincronoResposta proxyresp = proxyenvio.Execute(ref cab, enviarLoteRpsEnvio);
            // PROXY /////////////////////////////////////////////////////////////////////////////////

            // NÃO ALTERAR //////////////////////////////////////////////////////////////
            ms = new MemoryStream(512000);
            // This re-serialization of the raw proxy reply serves only the log below; resposta is
            // built later from the converted object.
            xs = new XmlSerializer(typeof(proxy_recepcionarLoteSincrono.EnviarLoteRpsSincronoResposta));
            xs.Serialize(ms, proxyresp);
            ms.Seek(0, SeekOrigin.Begin);
            fluxoXml = new byte[ms.Length];
            ms.Read(fluxoXml, 0, (int)ms.Length);
            string strXmlres = Encoding.UTF8.GetString(fluxoXml);
            // The raw reply is logged before conversion, so a failure inside
            // ConverteEnviarLoteRpsResposta still leaves the service's answer in the log.
            nfsecomum.Log.WriteLine("RESPOSTA" + "\r\n" + strXmlres);
            // NÃO ALTERAR //////////////////////////////////////////////////////////////

            // CONVERTE RESPOSTA //////////////////////////////////////////////////////////////
            EnviarLoteRpsResposta loteresp = ConverteEnviarLoteRpsResposta(envio, proxyresp);

            // NÃO ALTERAR //////////////////////////////////////////////////////////////
            ms = new MemoryStream(512000);
            // The converted reply, including the Protocolo naming the control file just written,
            // becomes the resposta string handed back to the host.
            xs = new XmlSerializer(typeof(EnviarLoteRpsResposta));
            xs.Serialize(ms, loteresp);
            ms.Seek(0, SeekOrigin.Begin);
            Byte[] fluxoXmlres = new byte[ms.Length];
            ms.Read(fluxoXmlres, 0, (int)ms.Length);
            // The host receives this string. Its Protocolo can later be passed to
            // BeltaroConsultarLoteRps, which then reads the control file instead of calling the
            // service.
            resposta = Encoding.UTF8.GetString(fluxoXmlres);
            // NÃO ALTERAR //////////////////////////////////////////////////////////////
        }

        /// <summary>
        /// Equivalente a BeltaroEnviarLoteRpsSincrono
        /// Envia o lote de RPS (Recibo Provisório de Serviço) para a prefeitura
        /// convertendo de ENVIOLOTERPS, do tipo EnviarLoteRpsSincronoEnvio,
        /// para os parâmetros de entrada do método Execute, gerados pelo Wsdl2CSharp.
        /// Converte também a resposta. 
        /// Implementação opicional, deve ser implementado apenas se a prefeitura suportar
        /// </summary>
        /// <param name="envio">Estrutura do lote a ser convertida</param >
        /// <param name="url">URL do webservice</param >
        /// <param name="certificado">Certificado digital obtido a partir do windows</param >
        /// <param name="resposta">Estrutura de resposta devidamente preenchida</param >
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            nfsecomum.Log.WriteLine("plugin_torvevia BeltaroEnviarLoteRpsSincrono " + VERSAO);
            resposta = "";
        }

        /// <summary>
        /// Equivalente a BeltaroConsultarLoteRps
        /// Esta chamada consulta a situação do lote identificado pelo protocolo retornado
        /// em uma chamada Beltaro RecepcionarLoteRps
        /// IMPLEMENTAÇÃO OBRIGATÓRIA
        /// </summary>
        /// <param name="envio">Estrutura do lote a ser convertida</param >
        /// <param name="url">URL do webservice</param >
        /// <param name="certificado">Certificado digital obtido a partir do windows</param >
        /// <param name="resposta">Estrutura de resposta devidamente preenchida</param >
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Tries the control file written by the send first and contacts the web service only
            // when no usable file is found.
            nfsecomum.Log.WriteLine("plugin_torvevia BeltaroConsultarLoteRps " + VERSAO);

            // The file name is the protocol returned by the send, Serie.Numero of the first RPS.
            // Serie "A" and number "15" give lotes/<CpfCnpj>/A.15.
            string arquivoResposta = Path.Combine("lotes", envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, envio.ConsultarLoteRpsEnvio.Protocolo);
            // All three checks must pass. The dot separates file-name protocols from protocols
            // issued by the service; File.Exists avoids opening a missing file; DentroDeLotes
            // refuses any path that resolves outside the lotes folder. If any check fails, the
            // request goes to the web service.
            if (envio.ConsultarLoteRpsEnvio.Protocolo.Contains(".") && File.Exists(arquivoResposta) && DentroDeLotes(arquivoResposta))
            {
                nfsecomum.Log.WriteLine("plugin_torvevia - Lê arquivo de controle " + arquivoResposta);
                // resposta is reset because the loop appends to it.
                resposta = "";

                // Lines are concatenated without separators, so the stored XML comes back as a
                // single line and any line breaks inside text values are lost.
                StreamReader reader = new StreamReader(arquivoResposta);
                while (reader.Peek() >= 0)
                {
                    resposta += reader.ReadLine();
                }
                reader.Close();
                nfsecomum.Log.WriteLine("RESPOSTA" + "\r\n" + resposta);
                // Returns early, so no request reaches the service when the control file answers
                // the consult.
                return;
            }
            // Reached when the protocol has no dot, the file is absent, or the path falls outside
            // lotes; the same protocol is then forwarded to the service unchanged.
            nfsecomum.Log.WriteLine("plugin_torvevia - Arquivo de controle não encontrado: " + arquivoResposta);

            // PROXY /////////////////////////////////////////////////////////////////////////////////
            proxy_hom_consultarLote.ConsultarLoteRpsEnvio proxyenvio = ConverteConsultarLoteRpsEnvio(envio);
            // PROXY /////////////////////////////////////////////////////////////////////////////////

            // NÃO ALTERAR //////////////////////////////////////////////////////////////
            Stream ms = new MemoryStream(512000);
            // Serialized only so the converted request can be logged and parsed; this request is
            // not signed, and the proxy object itself is what gets sent.
            XmlSerializer xs = new XmlSerializer(typeof(proxy_hom_consultarLote.ConsultarLoteRpsEnvio));
            xs.Serialize(ms, proxyenvio);
            ms.Seek(0, SeekOrigin.Begin);
            Byte[] fluxoXml = new byte[ms.Length];
            ms.Read(fluxoXml, 0, (int)ms.Length);
            string strXmlprov = Encoding.UTF8.GetString(fluxoXml);
            // NÃO ALTERAR //////////////////////////////////////////////////////////////

            nfsecomum.Log.WriteLine("ENVIO convertido" + "\r\n" + strXmlprov);

            // DADOS DA REQUISICAO /////////////////////////////////////////////////////
            XmlDocument xmldoc = new XmlDocument();
            // Parsing here makes malformed converted XML throw before any network call; the DOM is
            // not used for the send.
            xmldoc.LoadXml(strXmlprov);
            // DADOS DA REQUISICAO /////////////////////////////////////////////////////

            proxy_hom_consultarLote.ConsultarLoteRps proxyconsulta = new proxy_hom_consultarLote.ConsultarLoteRps();

            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            // Operation path for the lote consult, appended after the slash guaranteed above.
            proxyconsulta.Url = url + "aconsultarloterps";
            
            // Logged for the same reason as in the send: the log shows the endpoint actually used.
            nfsecomum.Log.WriteLine("URL: " + proxyconsulta.Url);

            // The same process-wide settings as in the send are reapplied, because this method can
            // be called without a send having run first.
            System.Net.ServicePointManager.Expect100Continue = false;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; // equivalente a Protocols="Tls1, Ssl3" em app.config e web.config
            System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;

            // The client certificate is attached only for https, as in the send.
            if (url.StartsWith("https") && certificado != null)
                proxyconsulta.ClientCertificates.Add(certificado);

            // Same header values as the send; cab is passed by ref and not read afterwards.
            proxy_hom_consultarLote.cabecalho cab = new proxy_hom_consultarLote.cabecalho();
            cab.Versao = "1.0";
            cab.versaoDados = "2.03";
            proxy_hom_consultarLote.ConsultarLoteRpsResposta proxyresp = proxyconsulta.Execute(ref cab, proxyenvio);
            // PROXY /////////////////////////////////////////////////////////////////////////////////

            // NÃO ALTERAR //////////////////////////////////////////////////////////////
            ms = new MemoryStream(512000);
            // The raw proxy reply is serialized only for the log.
            xs = new XmlSerializer(typeof(proxy_hom_consultarLote.ConsultarLoteRpsResposta));
            xs.Serialize(ms, proxyresp);
            ms.Seek(0, SeekOrigin.Begin);
            fluxoXml = new byte[ms.Length];
            ms.Read(fluxoXml, 0, (int)ms.Length);
            string strXmlres = Encoding.UTF8.GetString(fluxoXml);
            nfsecomum.Log.WriteLine("RESPOSTA" + "\r\n" + strXmlres);
            // NÃO ALTERAR //////////////////////////////////////////////////////////////

            // CONVERTE RESPOSTA //////////////////////////////////////////////////////////////
            ConsultarLoteRpsResposta lote = ConverteConsultarLoteRpsResposta(proxyresp);

            // NÃO ALTERAR //////////////////////////////////////////////////////////////
            ms = new MemoryStream(512000);
            // ConverteConsultarLoteRpsResposta has already remapped Situacao and picked which
            // message list to use; this serializes that result into resposta.
            xs = new XmlSerializer(typeof(ConsultarLoteRpsResposta));
            xs.Serialize(ms, lote);
            ms.Seek(0, SeekOrigin.Begin);
            fluxoXml = new byte[ms.Length];
            ms.Read(fluxoXml, 0, (int)ms.Length);
            resposta = Encoding.UTF8.GetString(fluxoXml);
            // NÃO ALTERAR //////////////////////////////////////////////////////////////
        }

        /// <summary>
        /// Equivalente a BeltaroConsultarNfse
        /// Esta chamada consulta uma NFSe específica pelo seu número
        /// PARA API817, ESTA OPERAÇÃO NÃO É OBRIGATÓRIA
        /// </summary>
        /// <param name="envio">Estrutura do lote a ser convertida</param >
        /// <param name="url">URL do webservice</param >
        /// <param name="certificado">Certificado digital obtido a partir do windows</param >
        /// <param name="resposta">Estrutura de resposta devidamente preenchida</param >
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Answers only from control files; no web service request is made here.
            nfsecomum.Log.WriteLine("plugin_torvevia BeltaroConsultarNfseRps " + VERSAO);

            // Uses the same Serie.Numero name as the send's first control file, so it finds the
            // reply of the lote whose first RPS had this series and number.
            string arquivoResposta = Path.Combine("lotes", envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie + "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero);
            // Unlike the lote consult, no dot is required here, because the name is always built
            // with one between series and number.
            if (File.Exists(arquivoResposta) && DentroDeLotes(arquivoResposta))
            {
                nfsecomum.Log.WriteLine("plugin_torvevia - Lê arquivo de controle " + arquivoResposta);
                resposta = "";

                // Lines are joined with no separator, as in the lote consult, so the replacements
                // below see the file as a single line.
                StreamReader reader = new StreamReader(arquivoResposta);
                while (reader.Peek() >= 0)
                {
                    resposta += reader.ReadLine();
                }
                reader.Close();
                nfsecomum.Log.WriteLine("RESPOSTA" + "\r\n" + resposta);

                // Reshapes the stored lote reply into an NFS-e reply. Replace renames both the
                // opening and closing root tags, and then removes the status and list wrappers.
                // For example, <ConsultarLoteRpsResposta
                // …><Situacao>4</Situacao><ListaNfse>…</ListaNfse></ConsultarLoteRpsResposta>
                // becomes <ConsultarNfseRpsResposta …>…</ConsultarNfseRpsResposta>.
                resposta = resposta.Replace("ConsultarLoteRpsResposta", "ConsultarNfseRpsResposta");
                // Matches only because the send builds the success wrapper with no whitespace
                // between Situacao and ListaNfse.
                resposta = resposta.Replace("<Situacao>4</Situacao><ListaNfse>", "");
                // The error file carries Situacao 3 and a message list; only the status element is
                // removed, and the messages remain under the renamed root.
                resposta = resposta.Replace("<Situacao>3</Situacao>", "");
                resposta = resposta.Replace("</ListaNfse>", "");

                nfsecomum.Log.WriteLine("RESPOSTA convertida" + "\r\n" + resposta);
            }
            else
            {
                // When no file is found, resposta keeps whatever value the caller passed in.
                nfsecomum.Log.WriteLine("plugin_torvevia - Arquivo de controle não encontrado: " + arquivoResposta);
            }
        }

        /// <summary>
        /// Equivalente a BeltaroConsultarNfse
        /// Esta chamada consulta uma NFSe específica pelo seu número
        /// PARA API817, ESTA OPERAÇÃO NÃO É OBRIGATÓRIA
        /// </summary>
        /// <param name="envio">Estrutura do lote a ser convertida</param >
        /// <param name="url">URL do webservice</param >
        /// <param name="certificado">Certificado digital obtido a partir do windows</param >
        /// <param name="resposta">Estrutura de resposta devidamente preenchida</param >
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Like BeltaroConsultarNfseRps, this answers only from control files, but the file is
            // located by NFS-e number.
            nfsecomum.Log.WriteLine("plugin_torvevia BeltaroConsultarNfse " + VERSAO);

            // Only NumeroNfseInicial of the range is used. The name matches the second control
            // file, which the send writes with newNfse.Numero, when retornaNumeroNfse yields that
            // same text.
            string arquivoResposta = Path.Combine("lotes", envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, Funcoes.FunGenericas.retornaNumeroNfse(envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial));
            // The same existence and lotes-folder checks apply; no dot is required because NFS-e
            // number files have none.
            if (File.Exists(arquivoResposta) && DentroDeLotes(arquivoResposta))
            {
                nfsecomum.Log.WriteLine("plugin_torvevia - Lê arquivo de controle " + arquivoResposta);
                resposta = "";

                StreamReader reader = new StreamReader(arquivoResposta);
                while (reader.Peek() >= 0)
                {
                    resposta += reader.ReadLine();
                }
                reader.Close();
                nfsecomum.Log.WriteLine("RESPOSTA" + "\r\n" + resposta);

                // Same reshaping as in BeltaroConsultarNfseRps, so both NFS-e consults hand the
                // host the same response shape from the same stored text.
                resposta = resposta.Replace("ConsultarLoteRpsResposta", "ConsultarNfseRpsResposta");
                resposta = resposta.Replace("<Situacao>4</Situacao><ListaNfse>", "");
                resposta = resposta.Replace("<Situacao>3</Situacao>", "");
                resposta = resposta.Replace("</ListaNfse>", "");

                Log.WriteLine("RESPOSTA convertida" + "\r\n" + resposta);
            }
            else
            {
                // resposta is left as the caller passed it, and no request is made.
                nfsecomum.Log.WriteLine("plugin_torvevia - Arquivo de controle não encontrado: " + arquivoResposta);
            }
        }
        
        /// <summary>
        /// Equivalente a CancelarNfse
        /// Esta chamada cancela uma determinada NFSe
        /// </summary>
        /// <param name="envio">Estrutura do lote a ser convertida</param >
        /// <param name="url">URL do webservice</param >
        /// <param name="certificado">Certificado digital obtido a partir do windows</param >
        /// <param name="resposta">Estrutura de resposta devidamente preenchida</param >
        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // No request is made; resposta is the text that Rotinas.OperacaoNaoImplementada builds
            // for "CancelarNfse".
            nfsecomum.Log.WriteLine("plugin_torvevia BeltaroCancelarNfse " + VERSAO);

            resposta = Rotinas.OperacaoNaoImplementada("CancelarNfse");

        }

        private string ConsultarSituacaoLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado)
        {
            string strXmlresp = "";
            nfsecomum.Log.WriteLine("RESPOSTA CONSULTA SITUACAO" + "\r\n" + strXmlresp);

            return strXmlresp;
        }
        #endregion
    
        #region Metodos de conversao para classes PROXY
        /// <summary>
        /// Builds the proxy request field by field from the common lote. envio is read only for
        /// ComplementoServicos, which must hold an entry at each RPS index used for
        /// ExigibilidadeISS 4.
        /// </summary>
        public proxy_recepcionarLoteSincrono.EnviarLoteRpsSincronoEnvio ConverteEnviarLoteRpsEnvio(EnviarLoteRpsEnvio orig, BeltaroEnviarLoteRpsEnvio envio)
        {
            proxy_recepcionarLoteSincrono.EnviarLoteRpsSincronoEnvio dest = new proxy_recepcionarLoteSincrono.EnviarLoteRpsSincronoEnvio();

            dest.LoteRps = new proxy_recepcionarLoteSincrono.tcLoteRps();
            // NumeroLote is text in the common type and long in the proxy; a non-numeric value
            // throws FormatException here.
            dest.LoteRps.NumeroLote = long.Parse(orig.LoteRps.NumeroLote);
            dest.LoteRps.InscricaoMunicipal = orig.LoteRps.InscricaoMunicipal;
            // Goes through text into Int16, so counts above 32767 throw OverflowException. The
            // value sizes ListaRps and bounds the loop, so orig.LoteRps.ListaRps must hold at
            // least that many entries.
            dest.LoteRps.QuantidadeRps = Int16.Parse(orig.LoteRps.QuantidadeRps.ToString());
            dest.LoteRps.Cnpj = new proxy_recepcionarLoteSincrono.tcCpfCnpj();
            // A length above 11 is treated as a 14-digit CNPJ and anything else as an 11-digit
            // CPF, for example "12345678000199" becomes Cnpj. Exactly one of the two proxy fields
            // is set.
            if (orig.LoteRps.CpfCnpj.Item.Length > 11) // eh cnpj
            {
                dest.LoteRps.Cnpj.Cnpj = orig.LoteRps.CpfCnpj.Item;
            }
            else
            {
                dest.LoteRps.Cnpj.Cpf = orig.LoteRps.CpfCnpj.Item;
            }
            // Entries are created in the loop; every index up to QuantidadeRps gets its own
            // declaration object.
            dest.LoteRps.ListaRps = new proxy_recepcionarLoteSincrono.tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];
            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {
                dest.LoteRps.ListaRps[i] = new proxy_recepcionarLoteSincrono.tcDeclaracaoPrestacaoServico();
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico = new proxy_recepcionarLoteSincrono.tcInfDeclaracaoPrestacaoServico();
                proxy_recepcionarLoteSincrono.tcInfDeclaracaoPrestacaoServico dtipinf = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                tcInfDeclaracaoPrestacaoServico otipinf = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                dtipinf.Rps = new proxy_recepcionarLoteSincrono.tcInfRps();
                proxy_recepcionarLoteSincrono.tcInfRps dtipinfrps = dtipinf.Rps;
                nfsetipos.tcInfRps otipinfrps = otipinf.Rps;
                // Sent as text in "yyyy-MM-dd" form, so any time-of-day part of Competencia is
                // dropped.
                dtipinf.Competencia = otipinf.Competencia.ToString("yyyy-MM-dd");
                dtipinf.Servico = new proxy_recepcionarLoteSincrono.tcDadosServico();
                proxy_recepcionarLoteSincrono.tcDadosServico dtipinfservico = dtipinf.Servico;
                nfsetipos.tcDadosServico otipinfservico = otipinf.Servico;
                dtipinfrps.IdentificacaoRps = new proxy_recepcionarLoteSincrono.tcIdentificacaoRps();
                // The RPS number is text in the common type; it must parse as long or the
                // conversion throws.
                dtipinfrps.IdentificacaoRps.Numero = long.Parse(otipinfrps.IdentificacaoRps.Numero);
                dtipinfrps.IdentificacaoRps.Serie = otipinfrps.IdentificacaoRps.Serie;
                dtipinfrps.IdentificacaoRps.Tipo = otipinfrps.IdentificacaoRps.Tipo;
                dtipinfrps.DataEmissao = otipinfrps.DataEmissao.ToString("yyyy-MM-dd");
                dtipinfrps.Status = otipinfrps.Status;
                // Substitution data is never carried over; RpsSubstituido is always null in the
                // request.
                dtipinfrps.RpsSubstituido = null;
                dtipinf.RegimeEspecialTributacao = otipinf.RegimeEspecialTributacao;
                dtipinf.OptanteSimplesNacional = otipinf.OptanteSimplesNacional;
                dtipinf.IncentivoFiscal = otipinf.IncentivoFiscal;
                dtipinfservico.Valores = new proxy_recepcionarLoteSincrono.tcValoresDeclaracaoServico();
                nfsetipos.tcValoresDeclaracaoServico otipinfservicovalores = otipinfservico.Valores;
                // Each amount goes from decimal to text and back through double, using the current
                // culture on both sides. Under pt-BR, 1500.75m becomes "1500,75" and parses back
                // to 1500.75.
                dtipinfservico.Valores.ValorServicos = double.Parse(otipinfservicovalores.ValorServicos.ToString());
                dtipinfservico.Valores.ValorDeducoes = double.Parse(otipinfservicovalores.ValorDeducoes.ToString());
                dtipinfservico.Valores.ValorPis = double.Parse(otipinfservicovalores.ValorPis.ToString());
                dtipinfservico.Valores.ValorCofins = double.Parse(otipinfservicovalores.ValorCofins.ToString());
                dtipinfservico.Valores.ValorInss = double.Parse(otipinfservicovalores.ValorInss.ToString());
                dtipinfservico.Valores.ValorIr = double.Parse(otipinfservicovalores.ValorIr.ToString());
                dtipinfservico.Valores.ValorCsll = double.Parse(otipinfservicovalores.ValorCsll.ToString());
                dtipinfservico.Valores.OutrasRetencoes = double.Parse(otipinfservicovalores.OutrasRetencoes.ToString());
                dtipinfservico.Valores.ValorIss = double.Parse(otipinfservicovalores.ValorIss.ToString());
                dtipinfservico.Valores.Aliquota = double.Parse(otipinfservicovalores.Aliquota.ToString());
                dtipinfservico.Valores.DescontoIncondicionado = double.Parse(otipinfservicovalores.DescontoIncondicionado.ToString());
                dtipinfservico.Valores.DescontoCondicionado = double.Parse(otipinfservicovalores.DescontoCondicionado.ToString());
                dtipinfservico.IssRetido = otipinfservico.IssRetido;
                // Specified is forced true so the element is always serialized. When the value is
                // 0, BeltaroEnviarLoteRps strips the resulting tag from the XML text before
                // signing.
                dtipinfservico.ResponsavelRetencaoSpecified = true;
                dtipinfservico.ResponsavelRetencao = otipinfservico.ResponsavelRetencao;
                dtipinfservico.ItemListaServico = otipinfservico.ItemListaServico;
                dtipinfservico.CodigoCnae = otipinfservico.CodigoCnae;
                dtipinfservico.CodigoTributacaoMunicipio = otipinfservico.CodigoTributacaoMunicipio;
                dtipinfservico.Discriminacao = otipinfservico.Discriminacao;
                dtipinfservico.CodigoMunicipio = otipinfservico.CodigoMunicipio;
                dtipinfservico.CodigoPais = otipinfservico.CodigoPais;
                dtipinfservico.ExigibilidadeISS = otipinfservico.ExigibilidadeISS;
                // Only for ExigibilidadeISS 1, 6 or 7 is MunicipioIncidencia filled, with the
                // service's CodigoMunicipio. For any other value it stays at the proxy default.
                if (otipinfservico.ExigibilidadeISS == 1 || otipinfservico.ExigibilidadeISS == 6 || otipinfservico.ExigibilidadeISS == 7)
                    dtipinfservico.MunicipioIncidencia = otipinfservico.CodigoMunicipio;
                dtipinfservico.NumeroProcesso = otipinfservico.NumeroProcesso;
                // The provider's CPF/CNPJ is taken from the lote header, not from this RPS's own
                // Prestador; only InscricaoMunicipal comes from the RPS.
                dtipinf.Prestador = new proxy_recepcionarLoteSincrono.tcIdentificacaoPessoaEmpresa();
                dtipinf.Prestador.CpfCnpj = new proxy_recepcionarLoteSincrono.tcCpfCnpj();
                if (orig.LoteRps.CpfCnpj.Item.Length > 11) // eh cnpj
                {
                    // Rewrites the lote-level Cnpj with the same value set before the loop, so
                    // repeating it per RPS changes nothing.
                    dest.LoteRps.Cnpj.Cnpj = orig.LoteRps.CpfCnpj.Item;
                    dtipinf.Prestador.CpfCnpj.Cnpj = orig.LoteRps.CpfCnpj.Item;
                }
                else
                {
                    dest.LoteRps.Cnpj.Cpf = orig.LoteRps.CpfCnpj.Item;
                    dtipinf.Prestador.CpfCnpj.Cpf = orig.LoteRps.CpfCnpj.Item;
                }
                dtipinf.Prestador.InscricaoMunicipal = otipinf.Prestador.InscricaoMunicipal;
                // TomadorServico is created even when the source has no Tomador, so such an RPS is
                // sent with an empty tomador element.
                dtipinf.TomadorServico = new proxy_recepcionarLoteSincrono.tcDadosTomador();
                proxy_recepcionarLoteSincrono.tcDadosTomador dtipinftomserv = dtipinf.TomadorServico;
                if (otipinf.Tomador != null)
                {
                    nfsetipos.tcDadosTomador otipinftomserv = otipinf.Tomador;
                    if (otipinftomserv.IdentificacaoTomador != null)
                    {
                        dtipinftomserv.IdentificacaoTomador =
                            new proxy_recepcionarLoteSincrono.tcIdentificacaoPessoaEmpresa();
                        if (otipinftomserv.IdentificacaoTomador.CpfCnpj != null)
                        {
                            dtipinftomserv.IdentificacaoTomador.CpfCnpj = new proxy_recepcionarLoteSincrono.tcCpfCnpj();
                            // Same length rule as the lote: more than 11 characters means CNPJ,
                            // otherwise CPF. A null Item would throw here.
                            if (otipinftomserv.IdentificacaoTomador.CpfCnpj.Item.Length > 11) // eh cnpj
                                dtipinftomserv.IdentificacaoTomador.CpfCnpj.Cnpj =
                                    otipinftomserv.IdentificacaoTomador.CpfCnpj.Item;
                            else
                                dtipinftomserv.IdentificacaoTomador.CpfCnpj.Cpf =
                                    otipinftomserv.IdentificacaoTomador.CpfCnpj.Item;
                        }
                        dtipinftomserv.IdentificacaoTomador.InscricaoMunicipal =
                            otipinftomserv.IdentificacaoTomador.InscricaoMunicipal;
                    }
                    dtipinftomserv.RazaoSocial = otipinftomserv.RazaoSocial;

                    // For ExigibilidadeISS 4 the country code from ComplementoServicos[i] replaces
                    // the one copied earlier, but only when it is non-null. This runs only inside
                    // the Tomador branch, so an RPS without a tomador keeps the original code.
                    if (otipinfservico.ExigibilidadeISS == 4)
                    {
                        if (envio.ComplementoServicos[i].Servico.CodigoPais != null)
                        {
                            dtipinfservico.CodigoPais = envio.ComplementoServicos[i].Servico.CodigoPais;
                        }
                    }
                    if (otipinftomserv.Endereco != null)
                    {
                        dtipinftomserv.Endereco = new proxy_recepcionarLoteSincrono.tcEndereco();
                        dtipinftomserv.Endereco.Endereco = otipinftomserv.Endereco.Endereco;
                        dtipinftomserv.Endereco.Numero = otipinftomserv.Endereco.Numero;
                        dtipinftomserv.Endereco.Complemento = otipinftomserv.Endereco.Complemento;
                        dtipinftomserv.Endereco.Bairro = otipinftomserv.Endereco.Bairro;
                        dtipinftomserv.Endereco.CodigoMunicipio = otipinftomserv.Endereco.CodigoMunicipio;
                        dtipinftomserv.Endereco.Uf = otipinftomserv.Endereco.Uf;
                        // An empty or null CEP leaves the proxy default. The CEP becomes an int,
                        // so leading zeros drop ("01310100" becomes 1310100) and a hyphenated CEP
                        // throws FormatException. ConverteNfse pads it back to 8 digits.
                        if (!String.IsNullOrEmpty(otipinftomserv.Endereco.Cep))
                            dtipinftomserv.Endereco.Cep = int.Parse(otipinftomserv.Endereco.Cep);
                    }
                    if (otipinftomserv.Contato != null)
                    {
                        dtipinftomserv.Contato = new proxy_recepcionarLoteSincrono.tcContato();
                        dtipinftomserv.Contato.Telefone = otipinftomserv.Contato.Telefone;
                        dtipinftomserv.Contato.Email = otipinftomserv.Contato.Email;
                    }
                }
                // Intermediary data is never sent.
                dtipinf.Intermediario = null;
            }

            return dest;
        }

        /// <summary>
        /// Builds the text stored as a control file and the common reply handed to the host. The
        /// control file is what the consult methods later read back.
        /// </summary>
        private EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(BeltaroEnviarLoteRpsEnvio envio, proxy_recepcionarLoteSincrono.EnviarLoteRpsSincronoResposta orig)
        {
            EnviarLoteRpsResposta dest = new EnviarLoteRpsResposta();
            ConsultarLoteRpsResposta respLote = new ConsultarLoteRpsResposta();
            // The provider's CPF/CNPJ names the subfolder under lotes that groups control files.
            string cnpj = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            String dirlote = Path.Combine("lotes", cnpj);
            string strXmlres = "";
            string fileconsult = "";
            // Named after the first RPS only, for example "A.15". This name becomes both the
            // control file and the Protocolo returned to the host.
            string fileout = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie + "." + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero;
            // Both the folder and the file must resolve under lotes. If either fails, nothing is
            // created or written, but the reply object is still returned.
            bool gravaControle = DentroDeLotes(dirlote) && DentroDeLotes(Path.Combine(dirlote, fileout));
            if (gravaControle && !Directory.Exists(dirlote))
            {
                Directory.CreateDirectory(dirlote);
            }
            // Success requires at least one CompNfse. Only the first one is converted, because
            // ConverteNfse reads CompNfse[0].
            if (orig.ListaNfse != null && orig.ListaNfse.CompNfse != null && orig.ListaNfse.CompNfse.Length > 0)
            {
                // NÃO ALTERAR //////////////////////////////////////////////////////////////
                Stream ms = new MemoryStream(512000);
                XmlSerializer xs;
                Byte[] fluxoXml;

                tcCompNfse[] tp = new tcCompNfse[1];
                tp[0] = new tcCompNfse();
                tp[0].Nfse = new nfsetipos.tcNfse();
                tp[0].Nfse.versao = "2.00";
                tp[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfsetipos.tcInfNfse newNfse = tp[0].Nfse.InfNfse;
                // Fills newNfse from the first returned NFS-e. Its Numero then serves as the
                // second control file name.
                ConverteNfse(orig.ListaNfse, newNfse);
                fileconsult = newNfse.Numero;
                // Only the tcInfNfse is serialized; Funcoes.FunGenericas.MontaCompNfse builds the
                // inner ListaNfse content from that XML and the CPF/CNPJ.
                xs = new XmlSerializer(typeof(tcInfNfse));
                xs.Serialize(ms, newNfse);
                ms.Seek(0, SeekOrigin.Begin);
                fluxoXml = new byte[ms.Length];
                ms.Read(fluxoXml, 0, (int)ms.Length);
                strXmlres = Encoding.UTF8.GetString(fluxoXml);
                // Wraps the content as a ConsultarLoteRpsResposta with Situacao 4 and no
                // whitespace around ListaNfse. The NFS-e consult methods strip exactly this
                // sequence.
                strXmlres = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarLoteRpsResposta xmlns=\"" + NAMESPACE + "\"><Situacao>4</Situacao><ListaNfse>" + Funcoes.FunGenericas.MontaCompNfse(strXmlres, cnpj) + "</ListaNfse></ConsultarLoteRpsResposta>";
                // NÃO ALTERAR //////////////////////////////////////////////////////////////
            }
            else
            {
                // Without NFS-e the stored reply is an error: Situacao 3 plus the service
                // messages. When the service sent no messages, the list stays without entries.
                respLote.Item = new ListaMensagemRetorno();
                respLote.Situacao = 3;
                ConverteListaMensagemRetorno(orig.ListaMensagemRetorno, (ListaMensagemRetorno)respLote.Item);
                Stream ms = new MemoryStream(512000);
                // Serialized under the same root name as the success text, so readers of the
                // control file always see a ConsultarLoteRpsResposta.
                XmlSerializer xs = new XmlSerializer(typeof(ConsultarLoteRpsResposta));
                xs.Serialize(ms, respLote);
                ms.Seek(0, SeekOrigin.Begin);
                Byte[] fluxoXml = new byte[ms.Length];
                ms.Read(fluxoXml, 0, (int)ms.Length);
                strXmlres = Encoding.UTF8.GetString(fluxoXml);
            }
            // Items and ItemsElementName are parallel arrays: each position in ItemsElementName
            // tells the serializer which element the same position in Items becomes.
            dest.Items = new object[3];
            dest.ItemsElementName = new ItemsChoiceType3[3];

            dest.ItemsElementName[0] = ItemsChoiceType3.NumeroLote;
            dest.Items[0] = orig.NumeroLote.ToString();

            dest.ItemsElementName[1] = ItemsChoiceType3.DataRecebimento;
            dest.Items[1] = orig.DataRecebimento;

            dest.ItemsElementName[2] = ItemsChoiceType3.Protocolo;
            // The Protocolo is the local file name, not a protocol issued by the service.
            // BeltaroConsultarLoteRps recognizes it by its dot.
            dest.Items[2] = fileout;

            StreamWriter sw;
            if (gravaControle)
            {
                // StreamWriter on a path creates or overwrites the file, so resending an RPS with
                // the same series and number replaces its earlier reply.
                sw = new StreamWriter(Path.Combine(dirlote, fileout));
                sw.WriteLine(strXmlres);
                sw.Close();
            }
            else
            {
                // Only logged; the host still receives the reply with this Protocolo, and a
                // consult with it falls through to the web service.
                nfsecomum.Log.WriteLine("plugin_torvevia - Caminho fora da pasta de lotes: " + Path.Combine(dirlote, fileout));
            }
            // The second copy is written only on success, and only when the path named by the
            // NFS-e number also resolves inside lotes. Its content is identical to the first.
            if (gravaControle && fileconsult != "" && DentroDeLotes(Path.Combine(dirlote, fileconsult)))
            {
                sw = new StreamWriter(Path.Combine(dirlote, fileconsult));
                sw.WriteLine(strXmlres);
                sw.Close();
            }

            return dest;
        }

        /// <summary>
        /// Unlike the send conversion, CNPJ versus CPF is chosen from ItemElementName rather than
        /// from the string length.
        /// </summary>
        public proxy_hom_consultarLote.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(BeltaroConsultarLoteRpsEnvio orig)
        {
            proxy_hom_consultarLote.ConsultarLoteRpsEnvio dest = new proxy_hom_consultarLote.ConsultarLoteRpsEnvio();

            dest.Prestador = new proxy_hom_consultarLote.tcIdentificacaoPessoaEmpresa();
            dest.Prestador.CpfCnpj = new proxy_hom_consultarLote.tcCpfCnpj();
            if (orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName == ItemChoiceType.cnpj)
            {
                dest.Prestador.CpfCnpj.Cnpj = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            }
            else
            {
                dest.Prestador.CpfCnpj.Cpf = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            }
            dest.Prestador.InscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            // The protocol is forwarded unchanged; it reaches here only when it had no dot or when
            // its control file was unusable.
            dest.Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo;

            return dest;
        }

        /// <summary>
        /// Maps the service's consult reply into the common type. Situacao decides between the
        /// NFS-e list and a message list.
        /// </summary>
        public ConsultarLoteRpsResposta ConverteConsultarLoteRpsResposta(proxy_hom_consultarLote.ConsultarLoteRpsResposta orig)
        {
            ConsultarLoteRpsResposta dest = new ConsultarLoteRpsResposta();

            dest.Situacao = orig.Situacao;

            // Only Situacao 4 yields an NFS-e list, and it holds exactly one CompNfse built from
            // the service's list.
            if (orig.Situacao == 4) // Lote consultado processado com sucesso
            {
                dest.Item = new ConsultarLoteRpsRespostaListaNfse();
                tcCompNfse[] tpn = new tcCompNfse[1];
                tpn[0] = new tcCompNfse();
                tpn[0].Nfse = new tcNfse();
                tpn[0].Nfse.versao = "2.00";
                tpn[0].Nfse.InfNfse = new tcInfNfse();
                tcInfNfse newNfse = tpn[0].Nfse.InfNfse;
                ConverteNfse(orig.ListaNfse, newNfse);
                ((ConsultarLoteRpsRespostaListaNfse)dest.Item).CompNfse = tpn;
            }
            else
            {
                // Values 0 and 1 become 3, so the host sees them as an error status. Any other
                // value apart from 4, for example 2, passes through unchanged.
                if (dest.Situacao == 0 || dest.Situacao == 1) // Lote não recebido ou Lote Processado com erro
                {
                    dest.Situacao = 3;
                }
                // ListaMensagemRetorno wins when both lists are present. If both are null or
                // empty, Item stays null.
                if (orig.ListaMensagemRetorno != null && orig.ListaMensagemRetorno.Length > 0)
                {
                    dest.Item = new ListaMensagemRetorno();
                    ConverteListaMensagemRetorno(orig.ListaMensagemRetorno, (ListaMensagemRetorno)dest.Item);
                }
                else if (orig.ListaMensagemRetornoLote != null && orig.ListaMensagemRetornoLote.Length > 0)
                {
                    dest.Item = new ListaMensagemRetornoLote();
                    ConverteListaMensagemRetornoLote(orig.ListaMensagemRetornoLote, (ListaMensagemRetornoLote)dest.Item);
                }
            }

            return dest;
        }

        /// <summary>
        /// Builds the proxy cancellation request; the CPF/CNPJ always goes into Cnpj, whatever its
        /// length.
        /// </summary>
        public proxy_hom_cancelarnfse.CancelarNfseEnvio ConverteCancelarNfseEnvio(CancelarNfseEnvio orig)
        {
            proxy_hom_cancelarnfse.CancelarNfseEnvio dest = new proxy_hom_cancelarnfse.CancelarNfseEnvio();


            dest.Pedido = new proxy_hom_cancelarnfse.tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new proxy_hom_cancelarnfse.tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new proxy_hom_cancelarnfse.tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new proxy_hom_cancelarnfse.tcCpfCnpj();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Cnpj = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            // The number is first normalized by FunGenericas.retornaNumeroNfse and must then parse
            // as long, or FormatException is thrown.
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = long.Parse(FunGenericas.retornaNumeroNfse(orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero));
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.Pedido.InfPedidoCancelamento.CodigoCancelamento.ToString();

            return dest;
        }

        /// <summary>
        /// A reply with messages becomes a message list. Otherwise the confirmation is copied into
        /// a single-entry RetCancelamento.
        /// </summary>
        public CancelarNfseResposta ConverteCancelarNfseResposta(proxy_hom_cancelarnfse.CancelarNfseResposta orig)
        {
            CancelarNfseResposta dest = new CancelarNfseResposta();

            if (orig.ListaMensagemRetorno != null && orig.ListaMensagemRetorno.Length > 0)
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno(orig.ListaMensagemRetorno, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            else
            {
                RetCancelamento rc = new RetCancelamento();
                rc.NfseCancelamento = new tcCancelamentoNfse[1];
                rc.NfseCancelamento[0] = new tcCancelamentoNfse();
                rc.NfseCancelamento[0].versao = "2.00";
                tcConfirmacaoCancelamento confi = new tcConfirmacaoCancelamento();
                // Without messages, RetCancelamento and its Confirmacao are assumed present; a
                // null in either throws NullReferenceException.
                proxy_hom_cancelarnfse.tcCancelamentoNfse origRc = orig.RetCancelamento;
                proxy_hom_cancelarnfse.tcConfirmacaoCancelamento origConf = origRc.Confirmacao;

                if (origConf.Pedido != null && origConf.Pedido.InfPedidoCancelamento != null)
                {
                    confi.Pedido = new tcPedidoCancelamento();
                    confi.Pedido.InfPedidoCancelamento = new tcInfPedidoCancelamento();
                    tcInfPedidoCancelamento inf = confi.Pedido.InfPedidoCancelamento;
                    proxy_hom_cancelarnfse.tcInfPedidoCancelamento origInf = origConf.Pedido.InfPedidoCancelamento;
                    inf.Id = origInf.Id;
                    // The code arrives as text and must fit sbyte, -128 to 127, or Parse throws.
                    inf.CodigoCancelamento = sbyte.Parse(origInf.CodigoCancelamento);
                    inf.CodigoCancelamentoSpecified = true;
                    if (origInf.IdentificacaoNfse != null)
                    {
                        inf.IdentificacaoNfse = new tcIdentificacaoNfse();
                        if (origInf.IdentificacaoNfse.CpfCnpj != null)
                        {
                            inf.IdentificacaoNfse.CpfCnpj = new tcCpfCnpj();
                            // The identifier is always labelled cnpj and copied from the proxy's
                            // Cnpj field.
                            inf.IdentificacaoNfse.CpfCnpj.ItemElementName = ItemChoiceType.cnpj;
                            inf.IdentificacaoNfse.CpfCnpj.Item = origInf.IdentificacaoNfse.CpfCnpj.Cnpj;
                        }
                        inf.IdentificacaoNfse.InscricaoMunicipal = origInf.IdentificacaoNfse.InscricaoMunicipal;
                        inf.IdentificacaoNfse.CodigoMunicipio = origInf.IdentificacaoNfse.CodigoMunicipio;
                        inf.IdentificacaoNfse.Numero = origInf.IdentificacaoNfse.Numero.ToString();
                    }
                }

                // The date goes through text and back under the current culture, the same
                // round-trip pattern used for amounts.
                confi.DataHora = DateTime.Parse(origConf.DataHora.ToString());

                rc.NfseCancelamento[0].Confirmacao = confi;
                dest.Item = rc;
            }

            return dest;
        }
        
        /// <summary>
        /// One overload exists per proxy namespace because each proxy declares its own
        /// tcMensagemRetorno type; all four copy Codigo, Mensagem and Correcao per index. A null
        /// source leaves dest untouched, and an empty one gives an empty array.
        /// </summary>
        private void ConverteListaMensagemRetorno(proxy_hom_recepcionarLote.tcMensagemRetorno[] orig, ListaMensagemRetorno dest)
        {
            if (orig == null) return;
            dest.MensagemRetorno = new tcMensagemRetorno[orig.Length];
            for (int i = 0; i < orig.Length; i++)
            {
                dest.MensagemRetorno[i] = new tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig[i].Correcao;
            }
        }

        /// <summary>
        /// Overload for the synchronous reception proxy, used by ConverteEnviarLoteRpsResposta for
        /// error replies.
        /// </summary>
        private void ConverteListaMensagemRetorno(proxy_recepcionarLoteSincrono.tcMensagemRetorno[] orig, ListaMensagemRetorno dest)
        {
            if (orig == null) return;
            dest.MensagemRetorno = new tcMensagemRetorno[orig.Length];
            for (int i = 0; i < orig.Length; i++)
            {
                dest.MensagemRetorno[i] = new tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig[i].Correcao;
            }
        }

        /// <summary>
        /// Overload for the lote consult proxy, used by ConverteConsultarLoteRpsResposta.
        /// </summary>
        private void ConverteListaMensagemRetorno(proxy_hom_consultarLote.tcMensagemRetorno[] orig, ListaMensagemRetorno dest)
        {
            if (orig == null) return;
            dest.MensagemRetorno = new tcMensagemRetorno[orig.Length];
            for (int i = 0; i < orig.Length; i++)
            {
                dest.MensagemRetorno[i] = new tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig[i].Correcao;
            }
        }

        /// <summary>
        /// Overload for the cancellation proxy, used by ConverteCancelarNfseResposta.
        /// </summary>
        private void ConverteListaMensagemRetorno(proxy_hom_cancelarnfse.tcMensagemRetorno[] orig, ListaMensagemRetorno dest)
        {
            if (orig == null) return;
            dest.MensagemRetorno = new tcMensagemRetorno[orig.Length];
            for (int i = 0; i < orig.Length; i++)
            {
                dest.MensagemRetorno[i] = new tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig[i].Correcao;
            }
        }

        /// <summary>
        /// Only the first message is copied, without Correcao. An empty non-null array makes
        /// orig[0] throw, which is why ConverteConsultarLoteRpsResposta calls this only when Length
        /// is above 0.
        /// </summary>
        private void ConverteListaMensagemRetornoLote(proxy_hom_consultarLote.tcMensagemRetornoLote[] orig, ListaMensagemRetornoLote dest)
        {
            if (orig == null) return;
            dest.MensagemRetorno = new tcMensagemRetornoLote[1];
            dest.MensagemRetorno[0] = new tcMensagemRetornoLote();
            dest.MensagemRetorno[0].Codigo = orig[0].Codigo;
            dest.MensagemRetorno[0].Mensagem = orig[0].Mensagem;
        }

        /// <summary>
        /// Copies the first CompNfse of a synchronous reception reply into nfseDest; any further
        /// NFS-e in the list are ignored.
        /// </summary>
        private void ConverteNfse(proxy_recepcionarLoteSincrono.EnviarLoteRpsSincronoRespostaListaNfse
            nfseOrig, tcInfNfse nfseDest)
        {
            proxy_recepcionarLoteSincrono.tcInfNfse infnfse = nfseOrig.CompNfse[0].Nfse.InfNfse;

            nfseDest.Id = infnfse.Id;
            // Numbers are text in the common types, so the numeric fields are converted with
            // ToString.
            nfseDest.Numero = infnfse.Numero.ToString();
            nfseDest.CodigoVerificacao = infnfse.CodigoVerificacao;
            // Converted through text under the current culture before DateTime.Parse.
            nfseDest.DataEmissao = DateTime.Parse(infnfse.DataEmissao.ToString());
            nfseDest.NfseSubstituida = null;
            nfseDest.OutrasInformacoes = null;

            if (infnfse.ValoresNfse != null)
            {
                nfseDest.ValoresNfse = new tcValoresNfse();
                // Each amount goes from double to text to decimal under the current culture; under
                // pt-BR, 0.05 becomes "0,05" and then 0.05m.
                nfseDest.ValoresNfse.BaseCalculo = decimal.Parse(infnfse.ValoresNfse.BaseCalculo.ToString());
                nfseDest.ValoresNfse.Aliquota = decimal.Parse(infnfse.ValoresNfse.Aliquota.ToString());
                nfseDest.ValoresNfse.ValorIss = decimal.Parse(infnfse.ValoresNfse.ValorIss.ToString());
                nfseDest.ValoresNfse.ValorLiquidoNfse = decimal.Parse(infnfse.ValoresNfse.ValorLiquidoNfse.ToString());
            }
            // Converted unconditionally, unlike ValoresNfse; PrestadorServico is likewise assumed
            // non-null on the next line.
            nfseDest.ValorCredito = decimal.Parse(infnfse.ValorCredito.ToString());
            if (infnfse.PrestadorServico.Endereco != null)
            {
                nfseDest.EnderecoPrestadorServico = new tcEndereco();
                nfseDest.EnderecoPrestadorServico.Endereco = infnfse.PrestadorServico.Endereco.Endereco;
                nfseDest.EnderecoPrestadorServico.Numero = infnfse.PrestadorServico.Endereco.Numero;
                nfseDest.EnderecoPrestadorServico.Complemento = infnfse.PrestadorServico.Endereco.Complemento;
                nfseDest.EnderecoPrestadorServico.Bairro = infnfse.PrestadorServico.Endereco.Bairro;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipio =
                             infnfse.PrestadorServico.Endereco.CodigoMunicipio;
                nfseDest.EnderecoPrestadorServico.Uf = infnfse.PrestadorServico.Endereco.Uf;
                // With CodigoPaisSpecified false, the serializer omits the provider's country
                // code.
                nfseDest.EnderecoPrestadorServico.CodigoPaisSpecified = false;
                // "D8" restores the leading zeros the int lost: 1310100 becomes "01310100".
                nfseDest.EnderecoPrestadorServico.Cep = infnfse.PrestadorServico.Endereco.Cep.ToString("D8");
            }
            if (infnfse.OrgaoGerador != null)
            {
                nfseDest.OrgaoGerador = new tcIdentificacaoOrgaoGerador();
                nfseDest.OrgaoGerador.CodigoMunicipio = infnfse.OrgaoGerador.CodigoMunicipio;
                nfseDest.OrgaoGerador.Uf = infnfse.OrgaoGerador.Uf;
            }
            // Returning here also skips the regime, Simples and incentive fields at the end, so
            // they keep their defaults.
            if (infnfse.DeclaracaoPrestacaoServico == null) return;
            nfseDest.DeclaracaoPrestacaoServico = new tcDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico =
                new tcInfDeclaracaoPrestacaoServico();
            tcInfDeclaracaoPrestacaoServico dinf =
                nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            proxy_recepcionarLoteSincrono.tcInfDeclaracaoPrestacaoServico oinf =
                infnfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            dinf.Rps = new tcInfRps();
            dinf.Rps.IdentificacaoRps = new tcIdentificacaoRps();
            dinf.Rps.IdentificacaoRps.Numero = oinf.Rps.IdentificacaoRps.Numero.ToString();
            dinf.Rps.IdentificacaoRps.Serie = oinf.Rps.IdentificacaoRps.Serie;
            dinf.Rps.IdentificacaoRps.Tipo = oinf.Rps.IdentificacaoRps.Tipo;
            dinf.Rps.DataEmissao = DateTime.Parse(oinf.Rps.DataEmissao.ToString());
            // The status is always written as 1, whatever the service returned.
            dinf.Rps.Status = 1;
            dinf.Rps.RpsSubstituido = null;

            dinf.Competencia = DateTime.Parse(oinf.Competencia.ToString());
            if (oinf.Servico != null)
            {
                dinf.Servico = new tcDadosServico();
                proxy_recepcionarLoteSincrono.tcDadosServico oinfservico = oinf.Servico;
                nfsetipos.tcDadosServico dinfservico = dinf.Servico;
                if (oinfservico.Valores != null)
                {
                    dinf.Servico.Valores = new tcValoresDeclaracaoServico();
                    proxy_recepcionarLoteSincrono.tcValoresDeclaracaoServico oinfservicovalores = oinfservico.Valores;
                    // Reads back the object created just above, so the assignments below fill
                    // dinf.Servico.Valores.
                    nfsetipos.tcValoresDeclaracaoServico dinfservicovalores = dinfservico.Valores;
                    dinfservicovalores.ValorServicos = decimal.Parse(oinfservicovalores.ValorServicos.ToString());
                    dinfservicovalores.ValorDeducoes = decimal.Parse(oinfservicovalores.ValorDeducoes.ToString());
                    // Each Specified flag is set so the serializer writes the value even when it
                    // is zero.
                    dinfservicovalores.ValorPisSpecified = true;
                    dinfservicovalores.ValorPis = decimal.Parse(oinfservicovalores.ValorPis.ToString());
                    dinfservicovalores.ValorCofinsSpecified = true;
                    dinfservicovalores.ValorCofins = decimal.Parse(oinfservicovalores.ValorCofins.ToString());
                    dinfservicovalores.ValorInssSpecified = true;
                    dinfservicovalores.ValorInss = decimal.Parse(oinfservicovalores.ValorInss.ToString());
                    dinfservicovalores.ValorIrSpecified = true;
                    dinfservicovalores.ValorIr = decimal.Parse(oinfservicovalores.ValorIr.ToString());
                    dinfservicovalores.ValorCsllSpecified = true;
                    dinfservicovalores.ValorCsll = decimal.Parse(oinfservicovalores.ValorCsll.ToString());
                    dinfservicovalores.OutrasRetencoesSpecified = true;
                    dinfservicovalores.OutrasRetencoes = decimal.Parse(oinfservicovalores.OutrasRetencoes.ToString());
                    dinfservicovalores.ValorIssSpecified = true;
                    dinfservicovalores.ValorIss = decimal.Parse(oinfservicovalores.ValorIss.ToString());
                    dinfservicovalores.AliquotaSpecified = true;
                    dinfservicovalores.Aliquota = decimal.Parse(oinfservicovalores.Aliquota.ToString());
                    dinfservicovalores.DescontoIncondicionadoSpecified = true;
                    dinfservicovalores.DescontoIncondicionado = decimal.Parse(oinfservicovalores.DescontoIncondicionado.ToString());
                    dinfservicovalores.DescontoCondicionadoSpecified = true;
                    dinfservicovalores.DescontoCondicionado = decimal.Parse(oinfservicovalores.DescontoCondicionado.ToString());
                }
                dinfservico.IssRetido = oinfservico.IssRetido;
                dinfservico.ResponsavelRetencaoSpecified = true;
                dinfservico.ResponsavelRetencao = oinfservico.ResponsavelRetencao;
                dinfservico.ItemListaServico = oinfservico.ItemListaServico;
                dinfservico.CodigoCnae = oinfservico.CodigoCnae;
                dinfservico.CodigoTributacaoMunicipio = oinfservico.CodigoTributacaoMunicipio;
                dinfservico.Discriminacao = oinfservico.Discriminacao;
                dinfservico.CodigoMunicipio = oinfservico.CodigoMunicipio;
                dinfservico.CodigoPais = oinfservico.CodigoPais;
                dinfservico.ExigibilidadeISS = oinfservico.ExigibilidadeISS;
                dinfservico.MunicipioIncidencia = oinfservico.MunicipioIncidencia;
                dinfservico.NumeroProcesso = oinfservico.NumeroProcesso;
            }
            if (oinf.Prestador != null)
            {
                dinf.Prestador = new tcIdentificacaoPrestador();
                dinf.Prestador.CpfCnpj = new tcCpfCnpj();
                // The provider is always labelled cnpj, and its value is taken from the proxy's
                // Cnpj field.
                dinf.Prestador.CpfCnpj.ItemElementName = ItemChoiceType.cnpj;
                dinf.Prestador.CpfCnpj.Item = oinf.Prestador.CpfCnpj.Cnpj;
                dinf.Prestador.InscricaoMunicipal = oinf.Prestador.InscricaoMunicipal;
            }

            if (oinf.TomadorServico != null)
            {
                dinf.Tomador = new tcDadosTomador();
                dinf.Tomador.IdentificacaoTomador = new tcIdentificacaoTomador();
                dinf.Tomador.IdentificacaoTomador.CpfCnpj = new tcCpfCnpj();
                // A null Cnpj selects the CPF. IdentificacaoTomador and its CpfCnpj are assumed
                // present whenever TomadorServico is.
                if (oinf.TomadorServico.IdentificacaoTomador.CpfCnpj.Cnpj != null)
                {
                    dinf.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = ItemChoiceType.cnpj;
                    dinf.Tomador.IdentificacaoTomador.CpfCnpj.Item = oinf.TomadorServico.IdentificacaoTomador.CpfCnpj.Cnpj;
                }
                else
                {
                    dinf.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = ItemChoiceType.cpf;
                    dinf.Tomador.IdentificacaoTomador.CpfCnpj.Item = oinf.TomadorServico.IdentificacaoTomador.CpfCnpj.Cpf;
                }
                dinf.Tomador.IdentificacaoTomador.InscricaoMunicipal =
                    oinf.TomadorServico.IdentificacaoTomador.InscricaoMunicipal;
                dinf.Tomador.RazaoSocial = oinf.TomadorServico.RazaoSocial;
                if (oinf.TomadorServico.Endereco != null)
                {
                    dinf.Tomador.Endereco = new tcEndereco();
                    dinf.Tomador.Endereco.Endereco = oinf.TomadorServico.Endereco.Endereco;
                    dinf.Tomador.Endereco.Numero = oinf.TomadorServico.Endereco.Numero;
                    dinf.Tomador.Endereco.Complemento = oinf.TomadorServico.Endereco.Complemento;
                    dinf.Tomador.Endereco.Bairro = oinf.TomadorServico.Endereco.Bairro;
                    dinf.Tomador.Endereco.CodigoMunicipio = oinf.TomadorServico.Endereco.CodigoMunicipio;
                    dinf.Tomador.Endereco.Uf = oinf.TomadorServico.Endereco.Uf;
                    // The CEP is padded to 8 digits, as for the provider address.
                    dinf.Tomador.Endereco.Cep = oinf.TomadorServico.Endereco.Cep.ToString("D8");
                }
                if (oinf.TomadorServico.Contato != null)
                {
                    dinf.Tomador.Contato = new tcContato();
                    dinf.Tomador.Contato.Email = oinf.TomadorServico.Contato.Email;
                    dinf.Tomador.Contato.Telefone = oinf.TomadorServico.Contato.Telefone;
                }
            }
            // Intermediary and construction data are never carried into the common NFS-e.
            dinf.Intermediario = null;
            dinf.ConstrucaoCivil = null;
            dinf.RegimeEspecialTributacao = oinf.RegimeEspecialTributacao;
            dinf.OptanteSimplesNacional = oinf.OptanteSimplesNacional;
            dinf.IncentivoFiscal = oinf.IncentivoFiscal;
        }
        #endregion
    }
}
