/*
 * Switches the whole camera game object on or off through one call.
 */
using Assets.Scripts.Common.Etc;

namespace Assets.Scripts.Tutorial.Common
{
    public class TutorialCamera : Singleton<TutorialCamera>
    {
        public void Active(bool state)
        {
            gameObject.SetActive(state);
        }
    }
}
