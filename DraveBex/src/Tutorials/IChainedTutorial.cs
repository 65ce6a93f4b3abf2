using BRADETO.XamarinFormsUtils.Animations;

namespace DraveBex.Tutorials
{
    /// <summary>
    /// A tutorial that collapses into a button which continues with the next tutorial.
    /// </summary>
    public interface IChainedTutorial
    {
        TweenView ContinueButton { get; }
    }
}
