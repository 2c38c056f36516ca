#pragma warning disable 1591

namespace DalvaRen {
	
	
	/// <summary>
	/// Designer generated class that used to be resolving resources at build time,
	/// we're keeping it here to avoid mass renaming throughout the project files.
	/// </summary>
	public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
	}
}
#pragma warning restore 1591
