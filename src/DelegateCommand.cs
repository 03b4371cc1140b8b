using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace LicenseManagerViewModel
{

    #region Name Spaces

    #endregion

    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other
    /// objects by invoking delegates. The default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        #region Private Members
        /// <summary>
        /// List Of CanExecuteChanged Event Subscription Handlers.
        /// </summary>
        private List<WeakReference> canExecuteChangedHandlers;
        #endregion

        #region Constructor
        /// <summary>
        /// Custmom Constructor
        /// </summary>
        /// <param name="executeMethod"></param>
        public DelegateCommand(Action executeMethod) : this(executeMethod, null, false) { }

        /// <summary>
        /// Custom Constructor
        /// </summary>
        /// <param name="executeMethod"></param>
        /// <param name="canExecuteMethod"></param>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod) : this(executeMethod, canExecuteMethod, false) { }
        #endregion

        #region Properties
        /// <summary>
        /// ICommand CanExecuteChanged Event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers go on CommandManager.RequerySuggested so WPF can requery CanExecute
            // automatically. They are also kept in the weak list that OnCanExecuteChanged raises.
            add
            {
                // Here the flag is set only by the constructor, so add and remove always take the
                // same branch for a given instance.
                if (!isAutomaticDisabled)
                {
                    CommandManager.RequerySuggested += value;
                }
                CommandManagerHelper.AddWeakReferenceHandler(ref canExecuteChangedHandlers, value, 2);
            }
            remove
            {
                if (!isAutomaticDisabled)
                {
                    CommandManager.RequerySuggested -= value;
                }
                CommandManagerHelper.RemoveWeakReferenceHandler(canExecuteChangedHandlers, value);
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Checks whether the method to mark CanExecute is Null, If Null Return True else 
        /// Return the method result.
        /// </summary>
        /// <returns>Returns true if Can Execute Method is null or Return the Condition to 
        /// Check the Executability.</returns>
        public bool CanExecute()
        {
            if (canExecuteMethod != null)
            {
                return canExecuteMethod();
            }

            return true;
        }

        /// <summary>
        /// Executes the method when execution method is not null.
        /// </summary>
        public void Execute()
        {
            if (executeMethod != null)
            {
                executeMethod();
            }
        }

        #endregion

        #region ICommand Members

        bool ICommand.CanExecute(object parameter)
        {
            // The parameter is ignored, and the parameterless CanExecute decides.
            return CanExecute();
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }
        #region Member Variables
        private readonly Action executeMethod = null;
        private readonly Func<bool> canExecuteMethod = null;
        private bool isAutomaticDisabled=false;

        #endregion
        #region Protected Methods
        /// <summary>
        /// Method that raises CanExecute changed when automatic disable is off. 
        /// This method is invoked only if the user has marked the property  
        /// IsAutomaticDisabled to false indicating that the user needs to be notified
        /// when the executing method result changes to know whether the command is 
        /// still executable.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            // Raises the stored handlers whether or not automatic requery is disabled.
            CommandManagerHelper.CallWeakReferenceHandlers(this.canExecuteChangedHandlers);
        }
        #endregion
        #region Custom Constructors

        /// <summary>
        /// Custom Constructor
        /// </summary>
        /// <param name="executeMethod">The Method that needs to be executed.</param>
        /// <param name="canExecuteMethod">The Method That determines the executability
        /// of the execute Method</param>
        /// <param name="isDisabled">A boolean that shows whether the idle stage CanExecute 
        /// needs to be checked.</param>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod, bool isDisabled)
        {
            // Every constructor chains here, so executeMethod is never null after construction.
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod");
            }

            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
            this.isAutomaticDisabled = isDisabled;
        }


        #endregion
        #endregion
    }
    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other objects by 
    /// invoking delegates. The default return value for the CanExecute method is 'true'.
    /// This differs from the DelegateCommand in the method that this class accepts a 
    /// parameter.
    /// </summary>
    /// <typeparam name="T">The parameter type that is passed to execute and check
    /// CanExecute</typeparam>
    public class DelegateCommand<T> : ICommand
    {
        #region Private Members
        /// <summary>
        /// List Of CanExecuteChanged Event Subscription Handlers.
        /// </summary>
        private List<WeakReference> canExecuteChangedHandlers;
        #endregion

        #region Constructor
        /// <summary>
        /// Custom Constructor
        /// </summary>
        /// <param name="executeMethod"></param>
        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null, false) { }

        /// <summary>
        /// Custom Constructor
        /// </summary>
        /// <param name="executeMethod"></param>
        /// <param name="canExecuteMethod"></param>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod) : this(executeMethod, canExecuteMethod, false) { }
        #endregion

        #region Properties
        /// <summary>
        /// ICommand CanExecuteChanged Event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (!isAutomaticDisabled)
                {
                    CommandManager.RequerySuggested += value;
                }
                CommandManagerHelper.AddWeakReferenceHandler(ref canExecuteChangedHandlers, value, 2);
            }
            remove
            {
                if (!isAutomaticDisabled)
                {
                    CommandManager.RequerySuggested -= value;
                }
                CommandManagerHelper.RemoveWeakReferenceHandler(canExecuteChangedHandlers, value);
            }
        }
        /// <summary>
        /// Changing the flag moves the handlers already subscribed onto or off RequerySuggested, so
        /// add and remove keep pairing correctly. The flag changes only after the move.
        /// </summary>
        public bool IsAutomaticDisabled
        {
            get
            {
                return isAutomaticDisabled;
            }
            set
            {
                if (this.isAutomaticDisabled != value)
                {
                    if (value)
                    {
                        CommandManagerHelper.RemoveHandlersFromRequerySuggested(this.canExecuteChangedHandlers);
                    }
                    else
                    {
                        CommandManagerHelper.AddHandlersToRequerySuggested(this.canExecuteChangedHandlers);
                    }
                    this.isAutomaticDisabled = value;
                }
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Checks whether the method to mark CanExecute is Null, If Null Return True else 
        /// Return the method result.
        /// </summary>
        /// <returns>Returns true if Can Execute Method is null or Return the Condition to 
        /// Check the Executability.</returns>
        public bool CanExecute(T parameter)
        {
            if (canExecuteMethod != null)
            {
                return canExecuteMethod(parameter);
            }

            return true;
        }

        /// <summary>
        /// Executes the method when execution method is not null.
        /// </summary>
        public void Execute(T parameter)
        {
            if (executeMethod != null)
            {
                executeMethod(parameter);
            }
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Casting null to a value type throws, so a missing parameter yields true only when there
        /// is no predicate.
        /// </summary>
        bool ICommand.CanExecute(object parameter)
        {
            // if T is of value type and the parameter is not set yet
            if (parameter == null && typeof(T).IsValueType)
            {
                return (canExecuteMethod == null);
            }

            return CanExecute((T)parameter);
        }

        void ICommand.Execute(object parameter)
        {
            // A null parameter for a value-type T, or a parameter of another type, makes the cast
            // throw before executeMethod runs.
            Execute((T)parameter);
        }
        #region Member Variables
        private readonly Action<T> executeMethod = null;
        private readonly Func<T, bool> canExecuteMethod = null;
        private bool isAutomaticDisabled = false;

        #endregion
        #region Protected Methods
        /// <summary>
        /// Method that raises CanExecute changed when automatic disable is off. 
        /// This method is invoked only if the user has marked the property  
        /// IsAutomaticDisabled to false indicating that the user needs to be notified
        /// when the executing method result changes to know whether the command is 
        /// still executable.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            CommandManagerHelper.CallWeakReferenceHandlers(this.canExecuteChangedHandlers);
        }
        #endregion
        #region Custom Constructors

        /// <summary>
        /// Custom Constructor
        /// </summary>
        /// <param name="executeMethod">The Method that needs to be executed.</param>
        /// <param name="canExecuteMethod">The Method That determines the executability
        /// of the execute Method</param>
        /// <param name="isDisabled">A boolean that shows whether the idle stage CanExecute 
        /// needs to be checked.</param>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, bool isDisabled)
        {
            // Every constructor chains here, so executeMethod is never null after construction.
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod");
            }

            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
            this.isAutomaticDisabled = isDisabled;
        }


        #endregion
        #endregion
    }
}
