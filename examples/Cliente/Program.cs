// Ejemplo: hace la parte del cliente Delphi, que crea KBiEnDot por COM.
using System;
using KBiEnDotBD;

namespace Cliente
{
	public class Program
	{
		public static int Main(string[] args)
		{
			KBiEnDot kbiendot = new KBiEnDot();
			object datos;
			string error;

			// args[0] is the server as host:port, args[1] the service name and args[2] the login
			// user.
			kbiendot.Set_Appserver(args[0], args[1]);
			if (kbiendot.ProgramLogin(new object[] { args[2] }, out datos, out error) == 1)
			{
				Console.WriteLine(error);
				return 1;
			}
			// Prints datos[0] when login returned an array, otherwise the error text.
			Console.WriteLine("Ingreso: " + (datos is object[] ? ((object[])datos)[0] : error));
			Console.WriteLine("Fecha del servidor: " + kbiendot.BuscarFechaServidor());

			string linea;
			// Each input line runs as one SQL statement until end of input. A result of 1 prints
			// the error; otherwise each row prints tab-separated.
			while ((linea = Console.ReadLine()) != null)
			{
				if (kbiendot.EjecutarSQL(new object[] { linea }, out datos, out error) == 1)
					Console.WriteLine(error);
				else
					foreach (object[] fila in (object[])datos)
						Console.WriteLine(string.Join("\t", fila));
			}
			kbiendot.Dispose();
			return 0;
		}
	}
}
