using System;

using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Communication.Adapters
{
    /// <summary>Connects together two QSMIs appropriately for send and receive operations. If you Send to your left QSMI, it will go to the right one, and vice
    /// versa.</summary>
    public class StreamJoiner<TMessage> : IDetachable
    {
        /// <summary>
        /// Set to null when that side is disposed or detached; the handlers check for null before
        /// sending.
        /// </summary>
        private IMessageStream<TMessage> _left;
        private IMessageStream<TMessage> _right;

        /// <summary>Initializes a new instance of StreamJoiner.</summary>
        /// <param name="left">The left wing of the join.</param>
        /// <param name="right">The right wing of the join.</param>
        public StreamJoiner(IMessageStream<TMessage> left, IMessageStream<TMessage> right, bool isEnabled = true)
        {
            if (left == null) { throw new ArgumentNullException("left"); }
            if (right == null) { throw new ArgumentNullException("right"); }

            // Set before subscribing, so a message arriving during construction already honors the
            // flag.
            this.IsEnabled = isEnabled;

            _left = left;
            _right = right;

            _left.MessageReceived += this.left_MessageReceived;
            _right.MessageReceived += this.right_MessageReceived;

            // Listening for Disposed lets the joiner drop a dead side without the caller having to
            // detach it.
            _left.Disposed += this.left_Disposed;
            _right.Disposed += this.right_Disposed;
        }

        /// <summary>Determines whether or not data will be propagated between our left and right sides. Default value is true.</summary>
        public bool IsEnabled { get; set; }

        #region Event Handlers

        private void left_MessageReceived(object sender, TMessage e)
        {
            // A message received on one side is sent out the other, so a message raised back on
            // the side it came from would bounce between the two.
            if (_right != null && this.IsEnabled)
            {
                _right.Send(e);
            }
        }

        private void right_MessageReceived(object sender, TMessage e)
        {
            if (_left != null && this.IsEnabled)
            {
                _left.Send(e);
            }
        }

        /// <summary>
        /// Also used by Detach with null arguments; the null check makes it safe to call
        /// repeatedly.
        /// </summary>
        private void right_Disposed(object sender, EventArgs e)
        {
            if (_right != null)
            {
                _right.MessageReceived -= right_MessageReceived;
                _right.Disposed -= right_Disposed;
                _right = null;
            }
        }

        private void left_Disposed(object sender, EventArgs e)
        {
            if (_left != null)
            {
                _left.MessageReceived -= left_MessageReceived;
                _left.Disposed -= left_Disposed;
                _left = null;
            }
        }

        #endregion


        #region IDetachable Members

        public void Detach(bool recursive = true)
        {
            // Captured before left_Disposed nulls _left.
            IDetachable detachable = _left as IDetachable;
            this.left_Disposed(null, null);
            if (recursive && detachable != null)
            {
                detachable.Detach(true);
            }

            detachable = _right as IDetachable;
            this.right_Disposed(null, null);
            if (recursive && detachable != null)
            {
                detachable.Detach(true);
            }
        }

        #endregion
    }
}
