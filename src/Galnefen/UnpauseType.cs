/*
 * Why the pause menu closed: None while it is open, or resumed, a custom button, or quit.
 */
namespace Galnefen {
    public enum UnpauseType { None, Resumed, Custom, Quit }
}
