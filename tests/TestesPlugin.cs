/*
 * Tests that drive plugin_torvevia through IPluginSolucao against an in-process stub web service
 * started once per class by the Servidor fixture. Most tests load a request template from an XML
 * file, change a few fields, call a plugin method that fills a ref string, and deserialize that
 * string. Several tests also check what the plugin writes under lotes/<CNPJ> and in the
 * Log.ARQUIVO log. Each test uses its own RPS number, 201 to 208, because the shared stub
 * remembers every emitted RPS key for the life of the fixture. Reusing a number would therefore
 * draw an E10 rejection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;
using plugins;
using servico_nfse;
using Xunit;

namespace tests
{
    // o web service substituto, numa porta livre do endereço local, e uma pasta de lotes vazia
    public class Servidor
    {
        /// <summary>
        /// The stub's listener prefix is the host root, so any path on this port reaches it; only
        /// the path's ending chooses between reception and consultation.
        /// </summary>
        public readonly string Url;

        public Servidor()
        {
            // Clears control files left by an earlier run, so tests that read lotes/<CNPJ>/A.2xx
            // see only files written in this run.
            if (Directory.Exists("lotes"))
            {
                Directory.Delete("lotes", true);
            }
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // stub's HttpListener can bind the same port.
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            // The stub starts listening in its constructor, and its background thread references
            // the instance, so the object need not be kept.
            new ServicoNfse("127.0.0.1", porta);
            Url = "http://127.0.0.1:" + porta + "/rpsstmhomologa/servlet";
        }
    }

    /// <summary>
    /// IClassFixture shares one Servidor across every test in this class, so the stub's protocol
    /// and NFS-e counters and its set of emitted RPS grow from test to test.
    /// </summary>
    public class TestesPlugin : IClassFixture<Servidor>
    {
        private const string CNPJ = "11222333000181";
        private readonly IPluginSolucao plugin = new plugin_torvevia();
        private readonly string url;

        public TestesPlugin(Servidor servidor)
        {
            url = servidor.Url;
        }

        private static T Le<T>(string arquivo)
        {
            using (FileStream entrada = File.OpenRead(arquivo))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(entrada);
            }
        }

        private static T LeTexto<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        /// <summary>
        /// Edits only the first RPS of lote1.xml; ajusta can change further fields before sending,
        /// and a null certificate sends the lot unsigned.
        /// </summary>
        private EnviarLoteRpsResposta Envia(string numero, string discriminacao, X509Certificate2 certificado = null, Action<tcInfDeclaracaoPrestacaoServico> ajusta = null)
        {
            BeltaroEnviarLoteRpsEnvio envio = Le<BeltaroEnviarLoteRpsEnvio>("lote1.xml");
            tcInfDeclaracaoPrestacaoServico inf = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
            inf.Rps.IdentificacaoRps.Numero = numero;
            inf.Servico.Discriminacao = discriminacao;
            if (ajusta != null)
            {
                ajusta(inf);
            }
            // A ref argument must be assigned before the call; the plugin writes its XML answer
            // into it.
            string resposta = "";
            plugin.BeltaroEnviarLoteRps(envio, url, certificado, ref resposta);
            return LeTexto<EnviarLoteRpsResposta>(resposta);
        }

        private ConsultarLoteRpsResposta ConsultaLote(string protocolo, string endereco = null)
        {
            BeltaroConsultarLoteRpsEnvio envio = Le<BeltaroConsultarLoteRpsEnvio>("consultarlote.xml");
            envio.ConsultarLoteRpsEnvio.Protocolo = protocolo;
            string resposta = "";
            // endereco replaces the fixture URL only when given, as in the https test.
            plugin.BeltaroConsultarLoteRps(envio, endereco ?? url, null, ref resposta);
            return LeTexto<ConsultarLoteRpsResposta>(resposta);
        }

        private static tcInfNfse Nfse(ConsultarLoteRpsResposta resposta)
        {
            // Situacao 4 is what the stub returns for a protocol it knows; the first CompNfse is
            // then read from the choice Item.
            Assert.Equal(4, resposta.Situacao);
            return ((ConsultarLoteRpsRespostaListaNfse)resposta.Item).CompNfse[0].Nfse.InfNfse;
        }

        private static string Mensagem(ConsultarLoteRpsResposta resposta)
        {
            // Asserts Situacao 3 before reading the first message, so a lot that was found fails
            // here instead of causing a cast error.
            Assert.Equal(3, resposta.Situacao);
            return ((ListaMensagemRetorno)resposta.Item).MensagemRetorno[0].Mensagem;
        }

        [Fact]
        public void EnviaLoteEGravaOsArquivosDeControle()
        {
            EnviarLoteRpsResposta resposta = Envia("201", "Suporte técnico");

            // Expects "1" in Items[0] and, in Items[2], the plugin's own protocol: series A and
            // the RPS number joined by a dot.
            Assert.Equal(new object[] { "1", "A.201" }, new[] { resposta.Items[0], resposta.Items[2] });
            string controle = Path.Combine("lotes", CNPJ, "A.201");
            // The control file holds a full ConsultarLoteRpsResposta, and a second file named
            // after the emitted NFS-e number must sit beside it.
            tcInfNfse nfse = Nfse(LeTexto<ConsultarLoteRpsResposta>(File.ReadAllText(controle)));
            Assert.True(File.Exists(Path.Combine("lotes", CNPJ, nfse.Numero)));
        }

        [Fact]
        public void EnviaLoteAssinadoQuandoHaCertificado()
        {
            // The log grows across tests and runs, so only the text appended after this offset is
            // examined.
            int inicio = File.Exists(Log.ARQUIVO) ? File.ReadAllText(Log.ARQUIVO).Length : 0;

            Envia("202", "Suporte técnico", new X509Certificate2("teste.pfx", "1234"));

            string log = File.ReadAllText(Log.ARQUIVO).Substring(inicio);
            // The signed request must reference Id 202, the RPS number set above, and carry a
            // signature value.
            string assinado = log.Substring(log.IndexOf("ENVIO assinado"));
            Assert.Contains("<Reference URI=\"#202\">", assinado);
            Assert.Contains("<SignatureValue>", assinado);
            // a NFS-e emitida traz o RPS como a prefeitura o recebeu: assinado
            Assert.Contains("<Reference URI=\"#202\">", log.Substring(log.IndexOf("RESPOSTA")));
        }

        [Fact]
        public void ConsultaLotePeloProtocoloDoPluginDevolveOsValoresEnviados()
        {
            Envia("203", "Suporte técnico");

            // Queries with the plugin's protocol A.203, not the stub's numeric one.
            tcInfNfse nfse = Nfse(ConsultaLote("A.203"));

            // The stub computes ISS as base times rate over 100, so 45 at a rate of 5 means a base
            // of 900.
            Assert.Equal(45m, nfse.ValoresNfse.ValorIss);
            tcValoresDeclaracaoServico valores = nfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Servico.Valores;
            Assert.Equal(new[] { 6.5m, 45m, 5m }, new[] { valores.ValorPis, valores.ValorIss, valores.Aliquota });
            // Checks that the optional PIS value keeps its Specified flag after the round trip
            // through the stub.
            Assert.True(valores.ValorPisSpecified);
            Assert.Equal("01001000", nfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Tomador.Endereco.Cep);
        }

        [Fact]
        public void EnviaTomadorNoExteriorSemCep()
        {
            // A foreign country code with no CEP; the test only requires that the consultation
            // ends in Situacao 4.
            Envia("208", "Suporte técnico", null, inf =>
            {
                inf.Tomador.Endereco.CodigoPais = 1600;
                inf.Tomador.Endereco.Cep = null;
            });

            Nfse(ConsultaLote("A.208"));
        }

        [Fact]
        public void ConsultaLotePeloProtocoloDaPrefeitura()
        {
            Envia("204", "Suporte técnico");
            // The stub numbers protocols as plain integers; the last one in the log is taken as
            // this send's.
            MatchCollection protocolos = Regex.Matches(File.ReadAllText(Log.ARQUIVO), "<Protocolo>(\\d+)</Protocolo>");
            tcInfNfse emitida = Nfse(LeTexto<ConsultarLoteRpsResposta>(File.ReadAllText(Path.Combine("lotes", CNPJ, "A.204"))));

            tcInfNfse nfse = Nfse(ConsultaLote(protocolos[protocolos.Count - 1].Groups[1].Value));

            // The NFS-e stored in the control file and the one fetched by the stub's protocol must
            // be the same document.
            Assert.Equal(emitida.Numero, nfse.Numero);
            Assert.Equal(emitida.CodigoVerificacao, nfse.CodigoVerificacao);
            Assert.Equal("204", nfse.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero);
        }

        [Fact]
        public void ConsultaNfseDoRpsPeloArquivoDeControle()
        {
            Envia("205", "Suporte técnico");
            BeltaroConsultarNfseRpsEnvio envio = Le<BeltaroConsultarNfseRpsEnvio>("consultarnfserps.xml");
            envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = "205";
            string resposta = "";

            // This query is answered from the control file, whose root must be
            // ConsultarNfseRpsResposta with CompNfse as its first child.
            plugin.BeltaroConsultarNfseRps(envio, url, null, ref resposta);

            XmlDocument documento = new XmlDocument();
            documento.LoadXml(resposta);
            Assert.Equal("ConsultarNfseRpsResposta", documento.DocumentElement.Name);
            Assert.Equal("CompNfse", documento.DocumentElement.FirstChild.Name);
            Assert.Contains("<Numero>205</Numero>", resposta);

            // sem arquivo de controle, a resposta fica como estava
            envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = "299";
            resposta = "inalterada";
            plugin.BeltaroConsultarNfseRps(envio, url, null, ref resposta);
            Assert.Equal("inalterada", resposta);
        }

        [Fact]
        public void ConsultaNfsePeloNumero()
        {
            Envia("206", "Suporte técnico");
            string numero = Nfse(ConsultaLote("A.206")).Numero;
            BeltaroConsultarNfseEnvio envio = Le<BeltaroConsultarNfseEnvio>("consultarnfse.xml");
            // The range start is zero-padded to 15 digits, for example "7" becomes
            // "000000000000007", while the answer must still contain the unpadded number.
            envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial = numero.PadLeft(15, '0');
            string resposta = "";

            plugin.BeltaroConsultarNfse(envio, url, null, ref resposta);

            Assert.Contains("<Numero>" + numero + "</Numero>", resposta);
            // 206 is the RPS number inside the returned declaration, as opposed to the NFS-e
            // number checked above.
            Assert.Contains("<Numero>206</Numero>", resposta);
        }

        [Fact]
        public void LoteRecusadoFicaComAsMensagensDaPrefeitura()
        {
            // An empty description makes the stub reject the lot with E41, yet the plugin still
            // answers with its own protocol A.207.
            EnviarLoteRpsResposta resposta = Envia("207", "");

            Assert.Equal("A.207", resposta.Items[2]);
            Assert.Contains("Discriminação", Mensagem(ConsultaLote("A.207")));
        }

        [Fact]
        public void ProtocoloDesconhecidoTrazAMensagemDaPrefeitura()
        {
            // The stub's protocols count up from 1 within this fixture, so 987654 is never issued
            // and the stub answers with E86.
            Assert.Contains("não encontrado", Mensagem(ConsultaLote("987654")));
        }

        [Fact]
        public void ConsultaLoteEmHttpsSemCertificadoVaiAoWebService()
        {
            // o substituto só fala http: a consulta chega à conexão, que falha
            Assert.IsType<WebException>(Record.Exception(() => ConsultaLote("987654", url.Replace("http:", "https:"))));
        }

        [Fact]
        public void ArquivoForaDaPastaDeLotesNaoELido()
        {
            // Written in the working directory, which "../../fora.1" reaches when resolved from
            // lotes/<CNPJ>; the plugin must answer not found instead of returning this file.
            File.WriteAllText("fora.1", "<segredo/>");

            Assert.Contains("não encontrado", Mensagem(ConsultaLote("../../fora.1")));
        }

        [Fact]
        public void CancelamentoNaoOferecidoPeloMunicipio()
        {
            string resposta = "";

            // The answer is expected to hold a message naming CancelarNfse, read from the choice
            // Item as a message list.
            plugin.BeltaroCancelarNfse(Le<BeltaroCancelarNfseEnvio>("cancelar.xml"), url, null, ref resposta);

            ListaMensagemRetorno mensagens = (ListaMensagemRetorno)LeTexto<CancelarNfseResposta>(resposta).Item;
            Assert.Contains("CancelarNfse", mensagens.MensagemRetorno[0].Mensagem);
        }

        [Fact]
        public void ConverteOPedidoDeCancelamento()
        {
            CancelarNfseEnvio pedido = Le<BeltaroCancelarNfseEnvio>("cancelar.xml").CancelarNfseEnvio;

            // Conversion changes types: the NFS-e number becomes the integer 1 and the
            // cancellation code the string "1".
            proxy_hom_cancelarnfse.tcInfPedidoCancelamento inf = new plugin_torvevia().ConverteCancelarNfseEnvio(pedido).Pedido.InfPedidoCancelamento;

            Assert.Equal(CNPJ, inf.IdentificacaoNfse.CpfCnpj.Cnpj);
            Assert.Equal("12345", inf.IdentificacaoNfse.InscricaoMunicipal);
            Assert.Equal(1, inf.IdentificacaoNfse.Numero);
            Assert.Equal(3550308, inf.IdentificacaoNfse.CodigoMunicipio);
            Assert.Equal("1", inf.CodigoCancelamento);
        }

        [Fact]
        public void ConverteARespostaDoCancelamento()
        {
            proxy_hom_cancelarnfse.CancelarNfseResposta origem = new proxy_hom_cancelarnfse.CancelarNfseResposta();
            origem.RetCancelamento = new proxy_hom_cancelarnfse.tcCancelamentoNfse();
            origem.RetCancelamento.Confirmacao = new proxy_hom_cancelarnfse.tcConfirmacaoCancelamento();
            // A fixed timestamp, so the converted confirmation can be compared exactly.
            origem.RetCancelamento.Confirmacao.DataHora = new DateTime(2026, 12, 10, 9, 30, 0);
            origem.RetCancelamento.Confirmacao.Pedido = new plugin_torvevia().ConverteCancelarNfseEnvio(Le<BeltaroCancelarNfseEnvio>("cancelar.xml").CancelarNfseEnvio).Pedido;
            // Set after conversion to check that the Id is carried into the converted answer.
            origem.RetCancelamento.Confirmacao.Pedido.InfPedidoCancelamento.Id = "C1";

            tcConfirmacaoCancelamento confirmacao = ((RetCancelamento)new plugin_torvevia().ConverteCancelarNfseResposta(origem).Item).NfseCancelamento[0].Confirmacao;

            Assert.Equal(new DateTime(2026, 12, 10, 9, 30, 0), confirmacao.DataHora);
            tcInfPedidoCancelamento inf = confirmacao.Pedido.InfPedidoCancelamento;
            Assert.Equal("C1", inf.Id);
            Assert.Equal(1, inf.CodigoCancelamento);
            // The reverse conversion turns the number back into the string "1" and the
            // cancellation code back into the integer 1.
            Assert.Equal(new[] { CNPJ, "12345", "1" }, new[] { inf.IdentificacaoNfse.CpfCnpj.Item, inf.IdentificacaoNfse.InscricaoMunicipal, inf.IdentificacaoNfse.Numero });
            Assert.Equal(3550308, inf.IdentificacaoNfse.CodigoMunicipio);

            // a prefeitura recusa: as mensagens passam ao hospedeiro
            origem.ListaMensagemRetorno = new[] { new proxy_hom_cancelarnfse.tcMensagemRetorno { Codigo = "E79", Mensagem = "NFS-e já cancelada" } };
            ListaMensagemRetorno mensagens = (ListaMensagemRetorno)new plugin_torvevia().ConverteCancelarNfseResposta(origem).Item;
            Assert.Equal("NFS-e já cancelada", mensagens.MensagemRetorno[0].Mensagem);
        }
    }
}
