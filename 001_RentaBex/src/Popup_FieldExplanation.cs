/*
 * Runs a paged explanation popup. Previous and Next move an index over m_Pages, and Refresh shows
 * only the current page. Previous hides on the first page and Next hides on the last, where Ok
 * appears instead. Ok and Close both close the screen.
 */
using allalor.screenmanager;
using UnityEngine;
using UnityEngine.UI;

public class Popup_FieldExplanation : BaseScreen
{
    public Button Btn_Previous;
    public Button Btn_Next;
    public Button Btn_Ok;
    public Button Btn_Close;

    public GameObject[] m_Pages;

    private int m_CurrentPage;

    private void Start()
    {
        Refresh();
    }

    public void OnClickPrevious()
    {
        // Clamped at zero, so pressing Previous on the first page stays there.
        m_CurrentPage--;

        if (m_CurrentPage < 0)
        {
            m_CurrentPage = 0;
        }

        Refresh();
    }

    public void OnClickNext()
    {
        if (m_CurrentPage < m_Pages.Length - 1)
        {
            m_CurrentPage++;
            Refresh();
        }
    }

    public void OnClickOk()
    {
        Close();
    }

    public void OnClickClose()
    {
        Close();
    }

    private void Refresh()
    {
        for (int i = 0; i < m_Pages.Length; i++)
        {
            m_Pages[i].SetActive(i == m_CurrentPage);
        }

        Btn_Previous.gameObject.SetActive(m_CurrentPage > 0);
        Btn_Next.gameObject.SetActive(m_CurrentPage < m_Pages.Length - 1);

        // Reads Next's state set just above, so this line must stay after it. With 3 pages, Ok
        // shows only at index 2, and with no pages it always shows.
        Btn_Ok.gameObject.SetActive(!Btn_Next.gameObject.activeSelf);
    }
}
