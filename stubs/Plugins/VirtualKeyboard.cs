// Stand-in for the VirtualKeyboard helper (on-screen keyboard for mobile builds): nothing to show on a desktop. Not the helper's code.
public class VirtualKeyboard
{
}
