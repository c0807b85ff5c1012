/*
 * Abstract base for message cards. Each card is a Border whose child is a three-row grid and whose
 * DataContext is its own MessageViewModel. Subclasses add elements to _contentGrid in Generate and
 * bind them by path to the view model.
 */
using System;
using System.Windows.Controls;
using WPFMsgPanel.Interface;
using System.Windows;

namespace WPFMsgPanel.Utilities
{
    //訊息提示框的上層類別
    public abstract class MessageBase:Border,IMessageBase,IDisposable
    {
        #region Attribution
        public MessageViewModel MessageModel { get; set; }
        protected Grid _contentGrid;
        #endregion

        #region Set element format
        public MessageBase()
        {
            _contentGrid = new Grid();

            //設定好Grid Row類型
            for (int i = 0; i < 3; i++)
            {
                // Auto-height rows: 0 for the header, 1 for the title, 2 for the body, each as
                // tall as its content.
                _contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            }

            this.Child = _contentGrid;

            MessageModel = new MessageViewModel();
            // Set here so bindings created later in subclass constructors resolve against this
            // model.
            this.DataContext = MessageModel;
        }
        public void SetMessageBorderStyle(Style style)
        {
            this.Style = style;
        }
        /// <summary>
        /// create the message form
        /// </summary>
        public abstract bool Generate();
        #endregion

        #region Deconstructor 
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed = false;
        protected void Dispose(bool disposing)
        {
            // A second Dispose call returns here.
            if (_disposed) return;
            if (disposing)
            {
                // Only drops the references; the grid stays the Border's child, and Generate after
                // Dispose would fail on the null field.
                _contentGrid = null;
                MessageModel = null;
            }
            _disposed = true;
        }
        #endregion
    }
}
