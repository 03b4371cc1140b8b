/*
 * Checks that the two command wrappers run the action they are given, ask the given predicate for
 * CanExecute, and refuse a null action when they are built.
 */
namespace LicenseManager.Tests
{
    using System;
    using System.Windows.Input;
    using LicenseManagerViewModel;
    using Xunit;

    public class DelegateCommandTests
    {
        [Fact]
        public void ExecutesTheActionAndAsksThePredicate()
        {
            int runs = 0;
            bool allowed = false;
            // The predicate closes over the local allowed, so flipping it between the two
            // CanExecute calls changes the answer without building a new command.
            ICommand command = new DelegateCommand(() => runs++, () => allowed);

            Assert.False(command.CanExecute(null));
            allowed = true;
            Assert.True(command.CanExecute(null));
            command.Execute(null);
            Assert.Equal(1, runs);
            // A command built without a predicate is expected to report that it can always
            // execute.
            Assert.True(new DelegateCommand(() => { }).CanExecute());
        }

        [Fact]
        public void GenericCommandPassesItsParameter()
        {
            string seen = null;
            ICommand command = new DelegateCommand<string>(value => seen = value, value => value != "no");

            Assert.False(command.CanExecute("no"));
            command.Execute("yes");
            Assert.Equal("yes", seen);
            // For an int command, CanExecute(null) is expected to be false even though its
            // predicate returns true for every value.
            Assert.False(((ICommand)new DelegateCommand<int>(value => { }, value => true)).CanExecute(null));
        }

        [Fact]
        public void NullActionIsRefused()
        {
            Assert.Throws<ArgumentNullException>(() => new DelegateCommand(null));
            Assert.Throws<ArgumentNullException>(() => new DelegateCommand<string>(null, value => true));
        }
    }
}
