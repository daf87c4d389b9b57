// Stand-in for the activation server, which can't be had. It refuses every key, so the
// activation check stays in force.
namespace LanvaTor.Activator
{
	static class ActivationServer
	{
		public static bool Activate(string key)
		{
			return false;
		}
	}
}
