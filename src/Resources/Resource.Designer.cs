#pragma warning disable 1591

namespace LanviZa {
	
	
	/// <summary>
	///  Construção automática do Recurso a partir dos IDs dos recursos compilados.
	///  DESCRIÇÃO: Esta classe fornece acesso a recursos referenciados de uma forma fortemente tipada.
	///  Se você removeu ou moveu um arquivo de recurso você DEVE RECONSTRUIR o
	///  projeto Android para que os designadores sejam atualizados corretam.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591
