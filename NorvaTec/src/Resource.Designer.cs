#pragma warning disable 1591

namespace NorvaTec {
	
	
	/// <summary>
	///  Aquesta classe és la encarregada de fer el binding amb la classe de Android
	/// </summary>
	public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
	}
}
#pragma warning restore 1591
