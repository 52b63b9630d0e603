using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LeitorCC;
using Xunit;

namespace LeitorCC.Tests
{
    // One class: the tests set the process-wide PTEID_CARD and PTEID_PIN.
    public class LeitorCCidadaoTests
    {
        private static readonly string[] camposId = { "Name", "FirstName", "Sex", "Height", "Nationality",
            "BirthDate", "CardNumber", "ExpiryDate", "Country", "FirstNameFather", "NameFather",
            "FirstNameMother", "NameMother", "Notes", "NIF", "NSS", "SNS", "CardVersion", "DeliveryDate",
            "DeliveryEntity", "DocumentType", "Locale" };
        private static readonly string[] camposMorada = { "DistrictDescription", "MunicipalityDescription",
            "FreguesiaDescription", "StreetTypeAbbreviation", "StreetType", "Street", "BuildingAbbreviation",
            "Building", "Door", "Floor", "Side", "Place", "Locality", "CP4", "CP3", "Postal" };

        // getDados' identity fields, with each card value equal to its field's name.
        private static readonly string[] esperadoId = { "Name", "FirstName", "Sex", "Height", "Nationality",
            "BirthDate", "CardNumber", "ExpiryDate", "Country", "FirstNameFather NameFather",
            "FirstNameMother NameMother", "Notes", "NIF", "NSS", "SNS", "CardVersion", "DeliveryDate",
            "DeliveryEntity", "DocumentType", "Locale" };

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty list.
        /// </summary>
        private readonly List<string> legendas = new List<string>();

        // Writes a card whose every field holds its own name, with PIN 1234, and points the stand-in at it.
        private static void Cartao(string pin)
        {
            string ficheiro = Path.GetTempFileName();
            // A line such as "Name=Name" is split at its first '=', so each field's value equals
            // its name. The extra PIN line is what GetAddress compares PTEID_PIN with.
            File.WriteAllLines(ficheiro, camposId.Concat(camposMorada).Select(c => c + "=" + c)
                .Concat(new[] { "PIN=1234" }));
            Environment.SetEnvironmentVariable("PTEID_CARD", ficheiro);
            Environment.SetEnvironmentVariable("PTEID_PIN", pin);
        }

        // Reads as a caller does; each message box shown is recorded by its caption and closed.
        private string Ler(LeitorCCidadao leitor)
        {
            // A Windows Forms timer ticks on this thread only while messages are pumped, so a
            // modal window opened inside getDados gets closed about 200 ms later.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The copy is needed because Close removes forms from OpenForms while it is being
                // enumerated.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    legendas.Add(f.Text);
                    f.Close();
                }
            };
            timer.Start();
            try { return leitor.getDados(); }
            finally { timer.Stop(); }
        }

        [Fact]
        public void LeIdentidadeSemPin()
        {
            Cartao(null);
            var leitor = new LeitorCCidadao();
            leitor.StartLeitorCC(false);
            leitor.dados = Ler(leitor);

            // The expected 21 parts are an empty part before the leading separator, then 20
            // identity parts, with the father's and mother's names each joined by a space.
            Assert.Equal(new[] { "" }.Concat(esperadoId), leitor.dados.Split(new[] { "<>" }, StringSplitOptions.None));
            Assert.Empty(legendas);
            leitor.cleanDados();
            Assert.Equal("", leitor.dados);
        }

        [Fact]
        public void LeMoradaComPinCerto()
        {
            Cartao("1234");
            var leitor = new LeitorCCidadao();
            leitor.StartLeitorCC(true);

            string[] partes = Ler(leitor).Split(new[] { "<>" }, StringSplitOptions.None);
            // 37 = 1 empty part + 20 identity parts + 16 address parts. Skip(21) leaves only the
            // address parts.
            Assert.Equal(37, partes.Length);
            Assert.Equal(camposMorada, partes.Skip(21));
            Assert.Empty(legendas);
        }

        [Fact]
        public void PinErradoMostraAvisoEDevolveVazio()
        {
            // "4321" has a valid length but differs from the card's 1234, which gives
            // E_PIN_INVALIDO.
            Cartao("4321");
            var leitor = new LeitorCCidadao();
            leitor.StartLeitorCC(true);

            Assert.Equal("", Ler(leitor));
            Assert.Equal(new[] { "Pin não válido" }, legendas);
        }

        [Fact]
        public void SemCartaoMostraAvisoEDevolveVazio()
        {
            Cartao(null);
            // PTEID_CARD still points at the deleted file, so Init throws E_NO_CARD.
            File.Delete(Environment.GetEnvironmentVariable("PTEID_CARD"));
            var leitor = new LeitorCCidadao();
            leitor.StartLeitorCC(false);

            Assert.Equal("", Ler(leitor));
            Assert.Equal(new[] { "Sem Cartão" }, legendas);
        }
    }
}
