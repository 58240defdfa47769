#pragma warning disable 1591

namespace SelbeZo {
	
	
	/// <summary>
	///  Helper classes that expose any resources in the Resource class as static 
	///  members.
	/// </summary> 
	public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant {
		
		public Resource() {
		}
	}
}
#pragma warning restore 1591
