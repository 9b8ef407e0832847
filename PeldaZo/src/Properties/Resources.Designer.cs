namespace PeldaZo.Properties
{
	/// <summary>
	/// The program's images, read from its embedded resources.
	/// </summary>
	internal static class Resources
	{
		private static System.Resources.ResourceManager resourceMan;

		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new System.Resources.ResourceManager("PeldaZo.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		internal static System.Drawing.Bitmap accept
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("accept"); }
		}

		internal static System.Drawing.Bitmap _16_em_plus
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("_16_em_plus"); }
		}
	}
}
