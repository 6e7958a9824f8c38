/*
 * A three-state answer: not understood, no or yes.
 */
namespace Renlenor.Controls.SchemeEditor
{
  public enum IHaveUnderstandWhatIAmDoing
  {
    IDonUnderstandWhatAreYouTalkingAbout,
    No,
    Yes
  }
}
