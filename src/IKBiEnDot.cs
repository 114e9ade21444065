/*
 * Declares the COM contract of the wrapper's own operations under a fixed interface GUID; these
 * members match the service contract's non-Midas operations, but array arguments are typed as
 * plain object so COM variants can be passed.
 */
using System;
using System.Runtime.InteropServices;

namespace KBiEnDotBD
{
	[Guid("948AFF06-3FEF-4C8D-859F-0D6B8B37C0A3")]
	[ComVisible(true)]
	public interface IKBiEnDot
	{
		
		/// <summary>
		/// Must be called before any other member, because it builds the channel that every other
		/// call uses.
		/// </summary>
		void Set_Appserver(string pStServidor, string pStServicio);
		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
		int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
		int ExecRemoteFunction(string FunctionName, object pDataIn, out object pDataOut, out string pStError);
	}
}
