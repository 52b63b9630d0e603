/*
 * Reads identity data from a card through the EIDPT library and returns it as one string of
 * fields, each prefixed with "<>". StartLeitorCC runs first: it stores the pin flag and calls
 * EIDPT.GetInstance. getDados then opens the library with Init, reads the identity fields, reads
 * the address fields only when pin is true, and closes with Exit(ExitMode.LeaveCard). Errors are
 * reported to the user in message boxes, and any handled failure returns "". getDados returns its
 * string rather than storing it in dados, which cleanDados resets to "".
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevScope.CartaoDeCidadao;

namespace LeitorCC
{
    public class LeitorCCidadao
    {
        private const string REGEX_ISSUER_NAME = @"CN=([^,]+),|CN=([^,]+)$";
        private const string REGEX_SUBJECT_NAME = @"^CN=([^,]+),";

        // Exposed variable that receives the content of the ID
        public string dados;

        private bool isCardPresent;
        private string currentReader;
        private List<string> readerList;
        // ProxyInfo for HTTPS requests
        private ProxyInfo proxyInfo;
        // SCWatcher to detect insertion/removal of cards
        private SCWatcher scWatcher;

        public LeitorCCidadao ClasseLeitor;
        /// <summary>
        /// Set only by StartLeitorCC and read by getDados. It decides whether the 16 address fields
        /// follow the 20 identity fields, so a caller that splits the result by position must know
        /// which mode was used.
        /// </summary>
        public bool pin;


        public void cleanDados()
        {
            // Resets to an empty string rather than null, so callers can read dados without a null
            // check.
            this.dados = "";
        }
        /// <summary>
        /// Call this before getDados so the pin flag is set. The value returned by
        /// EIDPT.GetInstance is discarded.
        /// </summary>
        public void StartLeitorCC(bool pin)
        {
            this.pin = pin;
            EIDPT.GetInstance();
        }

        public string getDados()
        {

            // Every field is prefixed with "<>", so a successful result always starts with the
            // separator and is never empty. For example, Name "A" and FirstName "B" give
            // "<>A<>B...". Splitting on "<>" yields a leading empty element, then 20 or 36 fields
            // in the order appended below. A field value that itself contains "<>" would shift
            // every later position.
            string tudo="";
            // Gets all card infos
            try
            {
                // Init runs on every call and is paired with the Exit call at the end of the
                // method, so each read opens and closes the library once.
                EIDPT.Init("");
                // SOD checking is switched on before GetID, so the identity read happens with
                // checking already enabled.
                EIDPT.SetSODChecking(true);



                Id card = EIDPT.GetID();

                // Name/FirstName
                tudo = tudo + "<>" + card.Name;
                tudo = tudo + "<>" + card.FirstName;
                tudo = tudo + "<>" + card.Sex;
                tudo = tudo + "<>" + card.Height;
                tudo = tudo + "<>" + card.Nationality;
                tudo = tudo + "<>" + card.BirthDate;
                tudo = tudo + "<>" + card.CardNumber;
                tudo = tudo + "<>" + card.ExpiryDate;
                tudo = tudo + "<>" + card.Country;
                // First and last names are joined with a space. If both are empty, the field is a
                // single space rather than empty.
                tudo = tudo + "<>" + string.Format("{0} {1}", card.FirstNameFather, card.NameFather);
                tudo = tudo + "<>" + string.Format("{0} {1}", card.FirstNameMother, card.NameMother);
                tudo = tudo + "<>" + card.Notes;
                tudo = tudo + "<>" + card.NIF;
                tudo = tudo + "<>" + card.NSS;
                tudo = tudo + "<>" + card.SNS;
                tudo = tudo + "<>" + card.CardVersion;
                tudo = tudo + "<>" + card.DeliveryDate;
                tudo = tudo + "<>" + card.DeliveryEntity;
                tudo = tudo + "<>" + card.DocumentType;
                tudo = tudo + "<>" + card.Locale;

                // Skipped when pin is false. In that case the result ends after Locale.
                if (this.pin)
                {
                    Address address = EIDPT.GetAddress();
                    tudo = tudo + "<>" + address.DistrictDescription;
                    tudo = tudo + "<>" + address.MunicipalityDescription;
                    tudo = tudo + "<>" + address.FreguesiaDescription;
                    tudo = tudo + "<>" + address.StreetTypeAbbreviation;
                    tudo = tudo + "<>" + address.StreetType;
                    tudo = tudo + "<>" + address.Street;
                    tudo = tudo + "<>" + address.BuildingAbbreviation;
                    tudo = tudo + "<>" + address.Building;
                    tudo = tudo + "<>" + address.Door;
                    tudo = tudo + "<>" + address.Floor;
                    tudo = tudo + "<>" + address.Side;
                    tudo = tudo + "<>" + address.Place;
                    tudo = tudo + "<>" + address.Locality;
                    tudo = tudo + "<>" + address.CP4;
                    tudo = tudo + "<>" + address.CP3;
                    tudo = tudo + "<>" + address.Postal;
                }
            }
            catch (AccessViolationException)
            {
                // This path shows its own message and exits directly. It returns before the shared
                // Exit call below, so Exit runs exactly once here too.
                MessageBox.Show("Erro de acesso.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                EIDPT.Exit(ExitMode.LeaveCard);
                return "";
            }
            catch (EIDPTException Ex)
            {
                // Each known result code maps to a fixed Portuguese message. Any code not listed
                // falls to default, which also shows the exception text.
                switch (Ex.ErrorCode)
                {
                    case ResultCode.SCARD_W_REMOVED_CARD:
                    case ResultCode.SCARD_E_NO_SMARTCARD:
                        {
                            MessageBox.Show("Sem cartão no leitor.", "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }

                    case ResultCode.E_PIN_INVALIDO:
                        {
                            MessageBox.Show("Código PIN errado.", "Pin não válido", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }

                    case ResultCode.SCARD_W_WRONG_CHV:
                        {
                            MessageBox.Show("Cartão errado.", "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }

                    case ResultCode.E_BAD_LEN:
                        {
                            MessageBox.Show("Tamanho do PIN errado.", "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }

                    case ResultCode.E_BAD_PARAM:
                        {
                            MessageBox.Show("Cartão Inválido.", "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }

                    case ResultCode.SCARD_E_SHARING_VIOLATION:
                        {
                            MessageBox.Show("Desconhecido.", "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }

                    case ResultCode.E_NO_CARD:
                        {
                            MessageBox.Show("Introduza o cartão no leitor.", "Sem Cartão", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        }

                    // E_IN_USE is deliberately silent: no message is shown and the method falls
                    // through to Exit and returns "".
                    case ResultCode.E_IN_USE:
                        {
                            break;
                        }

                    case ResultCode.SCARD_E_NO_READERS_AVAILABLE:
                        {
                            MessageBox.Show("Nenhum leitor encontrado.", "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }

                    case ResultCode.E_CARD_BEHAVIOR:
                        {
                            MessageBox.Show("Problema no leitor de cartões.", "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }

                    default:
                        {
                            // Ex.Message is appended directly after the sentence with no space
                            // between them.
                            MessageBox.Show("Ocorreu um erro ao lêr os dados do cartão." + Ex.Message, "ERRO", MessageBoxButtons.OK, MessageBoxIcon.Error);

                            break;
                        }
                }
                // This discards fields already gathered before the failure. For example, if the
                // identity fields were read but GetAddress threw, the partial identity data is not
                // returned.
                tudo = "";
            }
            // Reached after any EIDPTException, but not after an AccessViolationException, which
            // exits and returns first. An EIDPTException therefore yields "", so a failed read is
            // never taken for a complete one.
            EIDPT.Exit(ExitMode.LeaveCard);
            // On success this is the full "<>"-separated string. After a handled EIDPTException it
            // is "". Exceptions of any other type are not caught here and propagate to the caller
            // without Exit being called.
            return tudo;
        }

        /// <summary>
        /// Two entries each appear twice, and lookups behave the same either way.
        /// </summary>
        private List<string> knownCards = new List<string>(new string[]
        {
            "3B 7D 95 00 00 80 31 80 65 B0 83 11 C0 A9 83 00 90 00",
            "3B 95 95 40 FF D0 00 54 01 31",
            "3B 95 95 40 FF D0 00 54 01 32",
            "3B 7B 94 00 00 80 65 B0 83 01 01 74 83 00 90 00",
            "3B 6B 00 00 80 65 B0 83 01 01 74 83 00 90 00",
            "3B 6B 00 00 80 65 B0 83 01 03 74 83 00 90 00",
            "3B 7A 94 00 00 80 65 A2 01 01 01 3D 72 D6 43",
            "3B 7D 94 00 00 80 31 80 65 B0 83 01 01 90 83 00 90 00",
            "3B 65 00 00 D0 00 54 01 31",
            "3B 65 00 00 D0 00 54 01 32",
            "3B 95 95 40 FF D0 00 54 01 31",
            "3B 95 95 40 FF D0 00 54 01 32",
            "3B 7D 95 00 00 80 31 80 65 B0 83 11 C0 A9 83 00",
            "3B 7D 95 00 00 80 31 80 65 B0 83 11 C0 A9 83 00 90 00",
            "3B 7D 95 00 00 80 31 80 65 B0 83 11 00 C8 83 00",
            "3B 7D 95 00 00 80 31 80 65 B0 83 11 00 C8 83 00 90 00"
        });

        private byte[] notesFilePath = new byte[] { 0x3F, 0x00, 0x5F, 0x00, 0xEF, 0x07 };



    }
}
