using System.IO;
using System.Resources;

namespace CyviZo.Properties
{
	/// <summary>The program's resources in Properties/Resources.resx.</summary>
	internal static class Resources
	{
		static ResourceManager resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceManager == null)
					resourceManager = new ResourceManager("CyviZo.Properties.Resources", typeof(Resources).Assembly);
				return resourceManager;
			}
		}

		/// <summary>The sound played when a conversion is done.</summary>
		internal static UnmanagedMemoryStream SuccessSound
		{
			get { return ResourceManager.GetStream("SuccessSound"); }
		}
	}
}
