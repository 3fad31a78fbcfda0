/*
 * Tests RelayCommand: Execute passes its parameter to the action, CanExecute is true without a
 * predicate and otherwise follows it, and a null action is rejected at construction.
 */
using System;
using Xunit;

public class RelayCommandTests
{
    [Fact]
    public void ExecuteHandsItsParameterToTheAction()
    {
        object received = null;
        RelayCommand command = new RelayCommand(p => received = p);

        command.Execute("project");

        Assert.Equal("project", received);
    }

    [Fact]
    public void CanExecuteFollowsThePredicateWhenThereIsOne()
    {
        // Without a predicate, even a null parameter can execute.
        Assert.True(new RelayCommand(p => { }).CanExecute(null));

        RelayCommand command = new RelayCommand(p => { }, p => p != null);
        Assert.False(command.CanExecute(null));
        Assert.True(command.CanExecute(1));
    }

    [Fact]
    public void NullActionThrows()
    {
        Assert.Throws<ArgumentNullException>(() => new RelayCommand(null));
    }
}
