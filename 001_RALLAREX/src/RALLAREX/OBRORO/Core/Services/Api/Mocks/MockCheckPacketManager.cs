/*
 * Keeps two on/off flags that other code reads and sets through one shared instance.
 */
namespace RALLAREX.OBRORO.Core.Services.Api.Mocks
{
	public class MockCheckPacketManager
	{
		#region Singleton Implementation

		private static MockCheckPacketManager _Instance;
		/// <summary>
		/// Built on first access; later reads return that same object.
		/// </summary>
		public static MockCheckPacketManager Instance => _Instance ?? (_Instance = new MockCheckPacketManager());

		private MockCheckPacketManager()
		{
		}

		#endregion

		public bool ReceiveMockServiceOffer
		{ get; set; }

		public bool ReceiveMockServiceInformation
		{ get; set; }
	}
}
