using System;
using System.Runtime.InteropServices;

namespace LanvaTorSynthWrapper
{
	public static class InteropHelper
	{
		/// <summary>
		/// Copies the string into unmanaged memory as a NUL-terminated char*, which is not freed.
		/// </summary>
		public static unsafe sbyte* StringToChar(string str)
		{
			return (sbyte*)Marshal.StringToHGlobalAnsi(str);
		}
	}
}
