// SUBSTITUTO: web service de NFS-e do município (o de homologação, de RetornaURLs, não é alcançável daqui).
// Servidor SOAP pequeno num endereço local: lê o que os proxies de src/ enviam e responde na forma que eles leem.
// Emite de fato as NFS-e dos lotes recebidos e responde às consultas dos lotes que emitiu; guarda tudo em memória.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using proxy_hom_consultarLote;
using proxy_recepcionarLoteSincrono;
using tcMensagemRetorno = proxy_recepcionarLoteSincrono.tcMensagemRetorno;

namespace servico_nfse
{
    /// <summary>
    /// A background thread takes one HTTP request at a time and loads its body as XML. While
    /// holding a lock on the lot table, it sends paths ending in /arecepcionarloterpssincrono to
    /// Recepciona and every other path to Consulta. Each of these reads the request element named
    /// after its proxy type. Recepciona refuses the whole lot if any RPS lacks a description or
    /// repeats a prestador, series and number key already emitted. Otherwise it assigns a protocol,
    /// emits one NFS-e per RPS and stores the list under that protocol for Consulta. The reply goes
    /// inside SOAP Envelope, Body and ExecuteResponse, with any request cabecalho copied after it.
    /// </summary>
    public class ServicoNfse
    {
        private const string NAMESPACE = "http://www.abrasf.org.br/nfse.xsd";
        // código IBGE do estado (dois primeiros dígitos do município) seguido da UF
        private const string UFS = "11RO12AC13AM14RR15PA16AP17TO21MA22PI23CE24RN25PB26PE27AL28SE29BA31MG32ES33RJ35SP41PR42SC43RS50MS51MT52GO53DF";

        private readonly HttpListener ouvinte = new HttpListener();
        private readonly Dictionary<string, EnviarLoteRpsSincronoRespostaListaNfse> lotes = new Dictionary<string, EnviarLoteRpsSincronoRespostaListaNfse>();
        private readonly HashSet<string> rpsEmitidos = new HashSet<string>();
        private long ultimaNfse;
        private long ultimoProtocolo;

        // uso: servico_nfse.exe <endereço> <porta>, por exemplo 127.0.0.1 8080
        public static void Main(string[] args)
        {
            new ServicoNfse(args[0], int.Parse(args[1]));
            Console.WriteLine("Web service de NFS-e em http://" + args[0] + ":" + args[1] + "/rpsstmhomologa/servlet/");
            Thread.Sleep(Timeout.Infinite);
        }

        public ServicoNfse(string endereco, int porta)
        {
            ouvinte.Prefixes.Add("http://" + endereco + ":" + porta + "/");
            ouvinte.Start();
            new Thread(Atende) { IsBackground = true }.Start();
        }

        private void Atende()
        {
            while (true)
            {
                HttpListenerContext contexto = ouvinte.GetContext();
                XmlDocument pedido = new XmlDocument();
                pedido.Load(contexto.Request.InputStream);
                object resposta;
                lock (lotes)
                {
                    if (contexto.Request.Url.AbsolutePath.EndsWith("/arecepcionarloterpssincrono"))
                    {
                        resposta = Recepciona(Le<EnviarLoteRpsSincronoEnvio>(pedido));
                    }
                    else
                    {
                        resposta = Consulta(Le<ConsultarLoteRpsEnvio>(pedido));
                    }
                }
                // o cabeçalho vai e volta
                XmlNode cabecalho = pedido.GetElementsByTagName("cabecalho", NAMESPACE)[0];
                StringBuilder corpo = new StringBuilder();
                using (XmlWriter escritor = XmlWriter.Create(corpo, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    escritor.WriteStartElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
                    escritor.WriteStartElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
                    escritor.WriteStartElement("ExecuteResponse", NAMESPACE);
                    new XmlSerializer(resposta.GetType()).Serialize(escritor, resposta);
                    if (cabecalho != null)
                    {
                        cabecalho.WriteTo(escritor);
                    }
                    escritor.WriteEndDocument();
                }
                byte[] bytes = Encoding.UTF8.GetBytes(corpo.ToString());
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                contexto.Response.Close();
            }
        }

        private static T Le<T>(XmlDocument pedido)
        {
            XmlNode no = pedido.GetElementsByTagName(typeof(T).Name, NAMESPACE)[0];
            return (T)new XmlSerializer(typeof(T)).Deserialize(new XmlNodeReader(no));
        }

        private EnviarLoteRpsSincronoResposta Recepciona(EnviarLoteRpsSincronoEnvio envio)
        {
            EnviarLoteRpsSincronoResposta resposta = new EnviarLoteRpsSincronoResposta();
            resposta.NumeroLote = envio.LoteRps.NumeroLote;
            resposta.DataRecebimento = DateTime.Now;
            List<tcMensagemRetorno> erros = new List<tcMensagemRetorno>();
            foreach (tcDeclaracaoPrestacaoServico rps in envio.LoteRps.ListaRps)
            {
                tcInfDeclaracaoPrestacaoServico inf = rps.InfDeclaracaoPrestacaoServico;
                if (string.IsNullOrEmpty(inf.Servico.Discriminacao))
                {
                    erros.Add(Mensagem("E41", "Discriminação do serviço não informada (RPS " + inf.Rps.IdentificacaoRps.Numero + ")", "Informe a discriminação do serviço."));
                }
                if (rpsEmitidos.Contains(Chave(inf)))
                {
                    erros.Add(Mensagem("E10", "RPS " + inf.Rps.IdentificacaoRps.Serie + "." + inf.Rps.IdentificacaoRps.Numero + " já convertido em NFS-e", "Envie um RPS com outro número."));
                }
            }
            if (erros.Count > 0)
            {
                resposta.ListaMensagemRetorno = erros.ToArray();
                return resposta;
            }
            resposta.Protocolo = (++ultimoProtocolo).ToString();
            resposta.ListaNfse = new EnviarLoteRpsSincronoRespostaListaNfse();
            resposta.ListaNfse.CompNfse = new tcCompNfse[envio.LoteRps.ListaRps.Length];
            for (int i = 0; i < resposta.ListaNfse.CompNfse.Length; i++)
            {
                resposta.ListaNfse.CompNfse[i] = new tcCompNfse { Nfse = new tcNfse { InfNfse = Emite(envio.LoteRps.ListaRps[i]) } };
            }
            lotes[resposta.Protocolo] = resposta.ListaNfse;
            return resposta;
        }

        private tcInfNfse Emite(tcDeclaracaoPrestacaoServico rps)
        {
            tcInfDeclaracaoPrestacaoServico inf = rps.InfDeclaracaoPrestacaoServico;
            rpsEmitidos.Add(Chave(inf));
            tcInfNfse nfse = new tcInfNfse();
            nfse.Numero = ++ultimaNfse;
            nfse.Id = "Nfse" + nfse.Numero;
            nfse.DataEmissao = DateTime.Now;
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Chave(inf) + "|" + nfse.Numero + "|" + nfse.DataEmissao.ToString("o")));
                nfse.CodigoVerificacao = BitConverter.ToString(hash, 0, 4).Replace("-", "");
            }
            tcValoresDeclaracaoServico v = inf.Servico.Valores;
            nfse.ValoresNfse = new tcValoresNfse();
            nfse.ValoresNfse.BaseCalculo = v.ValorServicos - v.ValorDeducoes - v.DescontoIncondicionado;
            nfse.ValoresNfse.Aliquota = v.Aliquota;
            nfse.ValoresNfse.ValorIss = Math.Round(nfse.ValoresNfse.BaseCalculo * v.Aliquota / 100, 2);
            double retencoes = v.ValorPis + v.ValorCofins + v.ValorInss + v.ValorIr + v.ValorCsll + v.OutrasRetencoes
                + (inf.Servico.IssRetido == 1 ? nfse.ValoresNfse.ValorIss : 0);
            nfse.ValoresNfse.ValorLiquidoNfse = Math.Round(v.ValorServicos - retencoes - v.DescontoIncondicionado - v.DescontoCondicionado, 2);
            nfse.PrestadorServico = new tcDadosPrestador();
            nfse.OrgaoGerador = new tcIdentificacaoOrgaoGerador();
            nfse.OrgaoGerador.CodigoMunicipio = inf.Servico.CodigoMunicipio;
            int uf = UFS.IndexOf(inf.Servico.CodigoMunicipio.ToString().Substring(0, 2));
            nfse.OrgaoGerador.Uf = uf < 0 ? null : UFS.Substring(uf + 2, 2);
            nfse.DeclaracaoPrestacaoServico = rps;
            return nfse;
        }

        private ConsultarLoteRpsResposta Consulta(ConsultarLoteRpsEnvio envio)
        {
            ConsultarLoteRpsResposta resposta = new ConsultarLoteRpsResposta();
            EnviarLoteRpsSincronoRespostaListaNfse lista;
            if (envio.Protocolo != null && lotes.TryGetValue(envio.Protocolo, out lista))
            {
                resposta.Situacao = 4;
                resposta.ListaNfse = lista;
                return resposta;
            }
            resposta.Situacao = 1;
            resposta.ListaMensagemRetorno = new[] { new proxy_hom_consultarLote.tcMensagemRetorno { Codigo = "E86", Mensagem = "Lote de protocolo " + envio.Protocolo + " não encontrado", Correcao = "Confira o número do protocolo." } };
            return resposta;
        }

        // prestador, série e número identificam o RPS
        private static string Chave(tcInfDeclaracaoPrestacaoServico inf)
        {
            return (inf.Prestador.CpfCnpj.Cnpj ?? inf.Prestador.CpfCnpj.Cpf) + "|" + inf.Rps.IdentificacaoRps.Serie + "|" + inf.Rps.IdentificacaoRps.Numero;
        }

        private static tcMensagemRetorno Mensagem(string codigo, string mensagem, string correcao)
        {
            return new tcMensagemRetorno { Codigo = codigo, Mensagem = mensagem, Correcao = correcao };
        }
    }
}
