using System.Collections.Generic;
using TelraTia.UnityIAP;

namespace TelraTia.StoreFront.Views
{
    /// <summary>
    /// The in-app store screen. Opened while paid purchases wait to be given, it shows them first
    /// (GO_TO_PENDING_PURCHASES).
    /// </summary>
    public class StoreView : View
    {
        #region Constants
        private const string GO_TO_PENDING_PURCHASES_ACTION = "GO_TO_PENDING_PURCHASES";
        #endregion

        protected override void Awake()
        {
            base.Awake();
            // A store opened outside the flow has no parameters.
            m_Parameters = new Dictionary<string, object>();
        }

        public override void OnViewLoaded(Dictionary<string, object> parameters)
        {
            base.OnViewLoaded(parameters ?? new Dictionary<string, object>());
        }

        protected override void OnViewOpened()
        {
            base.OnViewOpened();

            if (SingletonComponent<Store>.Instance.PendingPurchases.Count > 0)
            {
                FlowManager.Instance.TriggerAction(GO_TO_PENDING_PURCHASES_ACTION);
            }
        }
    }
}
