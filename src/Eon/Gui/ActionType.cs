/*
 * Explicit values put NONE at 2, so default(ActionType) is TOUCH_UP.
 */
namespace Eon.Gui
{
public enum ActionType
{
	TOUCH_UP   = 0,
	TOUCH_DOWN = 1,
	NONE       = 2
};
}
