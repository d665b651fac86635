
/*
 * Declares a presenter with one reveal method per inject kind, covering timewarp, information,
 * control, video, image, audio, radio, phone call, welcome, discussion, whiteboard, email, text
 * message and plugin injects. It also reveals multiple-choice questions, which take question
 * contents instead of a ScenarioEvent, and can stop every presentation at once.
 */
namespace R3.Avalanche.Types
{
    public interface IInjectPresentationSystem
    {
        void RevealTimewarpEvent(ScenarioEvent inject);
        void RevealInformationEvent(ScenarioEvent inject);
        void RevealMultiChoiceQuestion(MultipleChoiceQuestionContents questionContents);
        void RevealControlEvent(ScenarioEvent inject);
        void RevealPlayVideoEvent(ScenarioEvent inject);
        void RevealImageEvent(ScenarioEvent inject);
        void RevealPlayAudioEvent(ScenarioEvent inject);
        void RevealRadioInject(ScenarioEvent inject);
        void RevealIncomingPhoneCall(ScenarioEvent inject);
        void RevealWelcomeEvent(ScenarioEvent inject);
        void RevealDiscussionInject(ScenarioEvent inject);
        void RevealWhiteboardInject(ScenarioEvent inject);
        void RevealEmailInject(ScenarioEvent inject);
        void RevealTextMessageInject(ScenarioEvent inject);
        void RevealPluginInject(ScenarioEvent inject);
        void StopAllPresentations();
    }
}
