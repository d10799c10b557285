/*
 * Base for carousel transitions; the displayer renders the next post only when signal is invoked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.News
{
    public abstract class bl_NewsTransitionBase : MonoBehaviour
    {
        public abstract void DoTransition(Action signal);
    }
}
