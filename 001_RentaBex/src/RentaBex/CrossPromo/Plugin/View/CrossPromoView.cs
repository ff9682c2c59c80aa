using RentaBex.CrossPromo.Plugin.Domain;
using RentaBex.CrossPromo.Plugin.Logic;
using UnityEngine;

namespace RentaBex.CrossPromo.Plugin.View
{
    /// <summary>
    /// The showcase view: connects its logic to the account service on Awake and shows the games
    /// it receives.
    /// </summary>
    public class CrossPromoView : MonoBehaviour
    {
        [SerializeField] private int m_NbColumns = 3;

        public CrossPromoLogic CrossPromoLogic { get; private set; }

        public int NbColumns
        {
            get { return m_NbColumns; }
        }

        public GroupProduct ShownGroup { get; private set; }

        private void Awake()
        {
            CrossPromoLogic = new CrossPromoLogic(this);
            CrossPromoLogic.ReceivingGroupProductEvent += OnReceivingGroupProduct;
            CrossPromoLogic.Init();
        }

        private void OnDestroy()
        {
            if (CrossPromoLogic != null)
            {
                CrossPromoLogic.ReceivingGroupProductEvent -= OnReceivingGroupProduct;
                CrossPromoLogic.Dispose();
            }
        }

        public void ShowMoreGamesPopup()
        {
            CrossPromoLogic.MoreGameRequest(MoreGamesFilters.All);
        }

        private void OnReceivingGroupProduct(GroupProduct groupProduct)
        {
            ShownGroup = groupProduct;
        }
    }
}
