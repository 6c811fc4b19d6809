/*
 * Base for menu components: on Awake it announces the object's name through OnMenuLoaded, then
 * runs the subclass's OnAwake hook.
 */
using UnityEngine;

public class BaseMenu : MonoBehaviour
{
    public static event System.Action<string> OnMenuLoaded;

    protected virtual void Awake()
    {
        if (OnMenuLoaded != null)
        {
            OnMenuLoaded.Invoke(this.name);
        }

        this.OnAwake();
    }

    protected virtual void OnAwake()
    {

    }
}
