// Stand-in for the DevScope.CartaoDeCidadao library, the Citizen Card middleware and the card
// reader under it. The card in the reader is a UTF-8 text file of "Field=value" lines whose path
// is in the environment variable PTEID_CARD; the PIN typed is the variable PTEID_PIN.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace DevScope.CartaoDeCidadao
{
    public class EIDPT
    {
        private static readonly EIDPT instancia = new EIDPT();
        private static Dictionary<string, string> linhas;
        private static bool sodChecking;

        public static EIDPT GetInstance()
        {
            return instancia;
        }

        public static void Init(string reader)
        {
            string cartao = Environment.GetEnvironmentVariable("PTEID_CARD");
            if (string.IsNullOrEmpty(cartao))
                throw new EIDPTException(ResultCode.SCARD_E_NO_READERS_AVAILABLE);
            if (!File.Exists(cartao))
                throw new EIDPTException(ResultCode.E_NO_CARD);
            linhas = new Dictionary<string, string>();
            foreach (string linha in File.ReadAllLines(cartao))
            {
                int igual = linha.IndexOf('=');
                if (igual > 0)
                    linhas[linha.Substring(0, igual)] = linha.Substring(igual + 1);
            }
        }

        // The stand-in card has no signature to check; the flag is only kept.
        public static void SetSODChecking(bool ativo)
        {
            sodChecking = ativo;
        }

        public static Id GetID()
        {
            return Preencher(new Id());
        }

        public static Address GetAddress()
        {
            string pin = Environment.GetEnvironmentVariable("PTEID_PIN");
            if (pin == null || !Regex.IsMatch(pin, @"^[0-9]{4,8}$"))
                throw new EIDPTException(ResultCode.E_BAD_LEN);
            string pinCartao;
            if (!linhas.TryGetValue("PIN", out pinCartao) || pin != pinCartao)
                throw new EIDPTException(ResultCode.E_PIN_INVALIDO);
            return Preencher(new Address());
        }

        public static void Exit(ExitMode mode)
        {
            linhas = null;
        }

        // Sets each public field from the card line of the same name; a field with no line stays null.
        private static T Preencher<T>(T dados)
        {
            foreach (var campo in typeof(T).GetFields())
            {
                string valor;
                if (linhas.TryGetValue(campo.Name, out valor))
                    campo.SetValue(dados, valor);
            }
            return dados;
        }
    }
}
