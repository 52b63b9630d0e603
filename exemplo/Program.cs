using System;
using LeitorCC;

namespace Exemplo
{
    // Reads the card as a caller of LeitorCC does; "pin" as the first argument reads the address too.
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var leitor = new LeitorCCidadao();
            leitor.StartLeitorCC(args.Length > 0 && args[0] == "pin");
            leitor.dados = leitor.getDados();

            // The result starts with the separator, so the first part is empty.
            string[] campos = leitor.dados.Split(new[] { "<>" }, StringSplitOptions.None);
            for (int i = 1; i < campos.Length; i++)
                Console.WriteLine(campos[i]);

            leitor.cleanDados();
        }
    }
}
