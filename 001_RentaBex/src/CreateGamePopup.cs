/*
 * Popup that asks whether the game is public or private. Public and Private invoke
 * OnCreateGameCallback, if it is set, with false or true, then remove the screen; Close removes it
 * without calling back.
 */
using UnityEngine;

public class CreateGamePopup : allalor.screenmanager.BaseScreen
{
    public System.Action<bool> OnCreateGameCallback
    {
        get;
        set;
    }

    public void OnPublicClick()
    {
        if (OnCreateGameCallback != null)
        {
            OnCreateGameCallback(false);
        }

        MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveScreen(this);
    }


    public void OnPrivateClick()
    {
        if (OnCreateGameCallback != null)
        {
            OnCreateGameCallback(true);
        }

        MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveScreen(this);
    }

    public void OnCloseClick()
    {
        MonoSingleton<allalor.screenmanager.ScreenManager>.Instance.RemoveScreen(this);
    }
}
