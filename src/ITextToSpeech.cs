/*
 * Contract whose implementers receive a text string through one method, returning nothing.
 */
namespace CALRILIO
{
    public interface ITextToSpeech
    {
        void Speak(string text);
    }
}
