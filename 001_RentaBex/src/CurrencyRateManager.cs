/*
 * Keeps a conversion rate between the store's price currency and US dollars, which other code
 * reads through static properties. Init seeds the rate from the saved IAP store data. It then
 * starts a coroutine that waits for boot to finish and for connectivity before fetching a fresh
 * rate, or listens for the connection event if offline. A parsed response updates the in-memory
 * rate and writes it back to the save data. Until any rate is known, readers get a default of 1.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;

public class CurrencyRateManager : MonoSingleton<CurrencyRateManager>
{
    #region Public properties

    /// <summary>
    /// True only when the singleton exists and a rate has come from save data, the dollar shortcut
    /// or a parsed response, so callers can tell a real rate from the default.
    /// </summary>
    public static bool IsCurrencyRateValid { get { return (MonoSingleton<CurrencyRateManager>.IsInstantiated && Instance.m_LatestCurrencyRate.HasValue); } }
    /// <summary>
    /// Falls back to DEFAULT_VALUE of 1 when there is no instance or no rate yet, so readers never
    /// touch an empty nullable.
    /// </summary>
    public static double CurrencyRate { get { return (MonoSingleton<CurrencyRateManager>.IsInstantiated && Instance.m_LatestCurrencyRate.HasValue) ? Instance.m_LatestCurrencyRate.Value : DEFAULT_VALUE; } }

    #endregion

    #region Protected and private methods

    protected override void Init()
    {
        // Loads the last saved rate first so CurrencyRate has a value before the network fetch
        // completes.
        m_LatestCurrencyRate = IglooSaveGameManager.Instance.DataIAPStore.m_USD_CurrencyRate;
        StartCoroutine(StartFetchCurrencyRate());
    }

    protected void OnDestroy()
    {
        StopAllCoroutines();
        base.OnDestroy();
    }

    private IEnumerator StartFetchCurrencyRate()
    {
        yield return StartCoroutine(WaitForManagers());

        if (AsmodeeManager2.Instance.ConnectionManager.HasConnectivity)
        {
            StartCoroutine(FetchCurrencyRate());
        }
        else
        {
            GenericEventManager.Instance.AddListener(EGlobalEvent.OnUserIsConnected, AsmodeeManager_OnUserIsConnected);
        }
    }

    private void AsmodeeManager_OnUserIsConnected()
    {
        StartCoroutine(FetchCurrencyRate());
    }

    private IEnumerator WaitForManagers()
    {
        while (true)
        {
            // Polls every half second and exits only once boot has finished and connectivity is
            // reported.
            if (ApplicationManager.Instance.IsAppBoot || !AsmodeeManager2.Instance.ConnectionManager.HasConnectivity)
                yield return new WaitForSeconds(0.5f);
            else
                break;
        }
    }

    private IEnumerator FetchCurrencyRate()
    {
        // Wait until the application has finished booting
        while (ApplicationManager.Instance.IsAppBoot)
            yield return null;

        string currencySymbol = GetCurrencySymbol();

        // A missing store manager or empty code leaves the current rate unchanged.
        if (string.IsNullOrEmpty(currencySymbol))
        {
            Debug.LogWarning("CurrencyRateManager :: FetchCurrencyRate : Cannot get currency with empty symbol");
        }
        else if (currencySymbol == "USD")
        {
            // Dollars need no request; this rate is kept in memory but not written to the save
            // data.
            m_LatestCurrencyRate = 1; // $ -> $
        }
        else
        {
            // For the code "EUR" this builds the base query ending in "s=" followed by "EURUSD=X".
            string requestUrl = CreateRequestUrl(currencySymbol);

            WWW request = new WWW(requestUrl);
            yield return request;

            ConvertRequestToRate(request);
        }
    }

    private string CreateRequestUrl(string currencySymbol)
    {
        const string yahooFinanceApi = "http://finance.yahoo.com/d/quotes.csv?e=.csv&f=c4l1&s=";
        const string yahooFinanceParam = "USD=X";
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(yahooFinanceApi).Append(currencySymbol).Append(yahooFinanceParam);

        return builder.ToString();
	}

	private void ConvertRequestToRate(WWW request)
    {
        double? newCurrencyRate = ConvertRequestTextToRate(request.text);

        // Only a parsed rate replaces the current one and is saved, so an unusable response leaves
        // the previous rate in place.
        if (newCurrencyRate.HasValue)
        {
            m_LatestCurrencyRate = newCurrencyRate.Value;
            IglooSaveGameManager.Instance.DataIAPStore.m_USD_CurrencyRate = m_LatestCurrencyRate.Value;
            IglooSaveGameManager.Instance.SaveIAPStore();
        }
        else
        {
			Debug.LogWarning ("Could not fetch currency rate from Yahoo correctly");
        }
    }

    private static string GetCurrencySymbol()
    {
        if (!CarcaStoreDataManager.IsInstantiated)
        {
            Debug.Log("IAP manager must be instantiated to get the currency symbol");
            return null;
        }
        return CarcaStoreDataManager.Instance.GetPriceCurrencyCode();
    }

    private double? ConvertRequestTextToRate(string requestText)
    {
        // Empty text? No rate
        if (string.IsNullOrEmpty(requestText))
            return null;

        // Split the string : The rate is after the comma
        string[] parts = requestText.Split(',');
        // For a response such as "EUR,0.85" the split gives "EUR" and "0.85", and the second part
        // is the rate.
        if (parts == null || parts.Length < 2)
            return null;

        // Convert to float:
        float newCurrencyRate;
        // Invariant culture keeps the dot as the decimal separator on devices whose locale uses a
        // comma; the float result is widened to double on return.
        if (float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out newCurrencyRate))
            return newCurrencyRate;

        return null;
    }

    #endregion

    #region Private fields

    /// <summary>
    /// Null means no rate is known yet.
    /// </summary>
    private double? m_LatestCurrencyRate;
    private const double DEFAULT_VALUE = 1;

    #endregion
}
