/*
 * Contract for the three editable text fields of an age gate view.
 */
namespace TelraTia.AgeGates.UI {

    public interface IAgeGateLabels {

        string ChallengePrompt { get; set; }
        string Title { get; set; }
        string UserInput { get; set; }

    }
}
