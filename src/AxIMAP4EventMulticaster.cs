namespace AxFATHMAILLib {
	using System.Runtime.InteropServices;
	// Lets create a managed EventMulticaster for our sink

    [ClassInterface( ClassInterfaceType.None )]
	public class AxIMAP4EventMulticaster : FATHMAILLib._IIMAP4Events {
        private AxIMAP4 parent;
		
		/// <summary>
		/// One multicaster per AxIMAP4, created in that control's CreateSink.
		/// </summary>
		public AxIMAP4EventMulticaster(AxIMAP4 parent) {
			this.parent = parent;
		}
	}
}
