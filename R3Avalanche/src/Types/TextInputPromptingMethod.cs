/*
 * Text prompt taking a caption and a prompt; the ref enteredText carries text in and out, and a
 * bool is returned.
 */
namespace R3.Avalanche.Types
{
    public delegate bool TextInputPromptingMethod(string caption, string prompt, ref string enteredText);
}
