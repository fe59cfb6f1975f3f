using WorldCreator3.UI.Actions;
using Xunit;

namespace Tests.Materials;

/// <summary>
/// The undo rules every edit rests on, on a manager of its own (the program's is shared).
/// </summary>
public class ActionManagerTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets an empty history.
    /// </summary>
    private readonly ActionManager actions = new();
    private readonly List<string> log = new();

    /// <summary>
    /// The false argument records the step. The discard case passes true, as in the redo test
    /// below.
    /// </summary>
    private void Do(string name, Action<bool> destroyed = null) =>
        actions.Do(name, () => log.Add("do " + name), () => log.Add("undo " + name), false, destroyed);

    [Fact]
    public void AGroupIsOneStepUndoneInReverseAndEmptyGroupsAreDropped()
    {
        actions.OpenGroup("outer");
        Do("a");
        actions.OpenGroup("inner");
        Do("b");
        actions.CloseGroup();
        actions.OpenGroup("empty");
        actions.CloseGroup();
        actions.CloseGroup();

        Assert.Equal("outer", Assert.Single(actions.UndoActions).Name);
        log.Clear();
        Assert.True(actions.Undo());
        Assert.Equal(new[] { "undo b", "undo a" }, log);
        log.Clear();
        Assert.True(actions.Redo());
        Assert.Equal(new[] { "do a", "do b" }, log);
        // Closing with no group open throws.
        Assert.Throws<InvalidOperationException>(actions.CloseGroup);
    }

    [Fact]
    public void ANewStepClearsTheRedoStepsAndDestroysThemUndone()
    {
        bool? aDone = null;
        Do("a", done => aDone = done);
        actions.Undo();
        Do("b");

        Assert.False(actions.Redo());
        // The dropped redo step is destroyed with false, which tells it that it was left undone.
        Assert.False(aDone);
        Assert.Equal("b", Assert.Single(actions.UndoActions).Name);

        // A discarded step runs and is destroyed at once, leaving both histories as they were.
        bool? cDone = null;
        actions.Do("c", () => log.Add("do c"), null, true, done => cDone = done);
        Assert.True(cDone);
        Assert.Equal("b", Assert.Single(actions.UndoActions).Name);
    }

    [Fact]
    public void TheHistoryKeepsTenThousandStepsAndDestroysTheOldestBeyond()
    {
        var destroyed = new List<int>();
        // 10,001 steps is one over the limit, so step 0 alone is destroyed and "1" becomes the
        // oldest.
        for (int i = 0; i <= 10000; i++)
        {
            // The for variable is shared by all iterations, so each callback needs its own copy to
            // report its own step.
            int n = i;
            actions.Add(n.ToString(), null, null, done => destroyed.Add(n));
        }

        Assert.Equal(new[] { 0 }, destroyed);
        Assert.Equal(10000, actions.UndoActions.Count());
        Assert.Equal("1", actions.UndoActions.First().Name);
    }
}
