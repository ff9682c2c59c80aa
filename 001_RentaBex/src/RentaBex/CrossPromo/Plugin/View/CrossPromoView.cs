using System.Collections;
using RentaBex.CrossPromo.Plugin.Domain;
using RentaBex.CrossPromo.Plugin.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.CrossPromo.Plugin.View
{
    /// <summary>
    /// The showcase view: connects its logic to the account service on Awake and shows the games
    /// it receives, a row each (name, description, image). A row opens its game's page; the close
    /// button closes the popup that holds the view.
    /// </summary>
    public class CrossPromoView : MonoBehaviour
    {
        [SerializeField] private int m_NbColumns = 3;
        [SerializeField] private Transform m_ProductParent;
        [SerializeField] private Button m_CloseButton;

        public CrossPromoLogic CrossPromoLogic { get; private set; }

        public int NbColumns
        {
            get { return m_NbColumns; }
        }

        public GroupProduct ShownGroup { get; private set; }

        private void Awake()
        {
            m_CloseButton.onClick.AddListener(OnCloseClick);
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

        public void OnCloseClick()
        {
            GetComponentInParent<allalor.screenmanager.BaseScreen>().Close();
        }

        private void OnReceivingGroupProduct(GroupProduct groupProduct)
        {
            ShownGroup = groupProduct;
            foreach (Transform vRow in m_ProductParent)
            {
                Destroy(vRow.gameObject);
            }
            foreach (Product vProduct in groupProduct.products)
            {
                AddRow(vProduct);
            }
        }

        /// <summary>
        /// A row named after the game, with its texts and its image (blank until the image arrives);
        /// pressing the row opens the game's page.
        /// </summary>
        private void AddRow(Product aProduct)
        {
            GameObject vRow = new GameObject(aProduct.name);
            vRow.transform.SetParent(m_ProductParent, false);
            AddChild<TextMeshProUGUI>(vRow, "Name").text = aProduct.name;
            AddChild<TextMeshProUGUI>(vRow, "Description").text = aProduct.description;
            StartCoroutine(LoadImage(AddChild<Image>(vRow, "Image"), aProduct.image_url));
            vRow.AddComponent<Button>().onClick.AddListener(() => Application.OpenURL(aProduct.url));
        }

        private static T AddChild<T>(GameObject aParent, string aName) where T : Component
        {
            GameObject vChild = new GameObject(aName);
            vChild.transform.SetParent(aParent.transform, false);
            return vChild.AddComponent<T>();
        }

        private IEnumerator LoadImage(Image aImage, string aUrl)
        {
            WWW vRequest = new WWW(aUrl);
            yield return vRequest;
            if (string.IsNullOrEmpty(vRequest.error) && aImage != null)
            {
                Texture2D vTexture = vRequest.texture;
                aImage.sprite = Sprite.Create(vTexture, new Rect(0, 0, vTexture.width, vTexture.height), new Vector2(0.5f, 0.5f));
            }
        }
    }
}
