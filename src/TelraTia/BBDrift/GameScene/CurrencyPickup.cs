/*
 * A pickup that, on collection, gives its collector GivenAmount of currency T: one, unless a
 * subclass overrides it.
 */
using TelraTia.VirtualCurrencies;

namespace TelraTia.BBDrift.GameScene
{
	public class CurrencyPickup<T> :
		Pickup
		where T : ICurrency
	{
		private const int DEFAULT_GIVEN_AMOUNT = 1;

		protected virtual int GivenAmount => DEFAULT_GIVEN_AMOUNT;

		protected override void OnPickedUp()
		{
			base.OnPickedUp();

			m_Collector.GiveCurrency<T>(GivenAmount);
		}
	}
}
