/*
 * Checks which exceptions StandardExceptionHandler shows and which it only logs. Expected data,
 * constraint and security exceptions, and data-layer lock and deadlock errors, appear in a message
 * box titled with the handler's caption and count as handled. Other data-layer errors and
 * out-of-memory are not shown and are logged as errors in the trace. Each call goes through
 * Shown.While, which records the boxes and the trace output.
 */
using System;
using System.Data;
using System.Security;
using Sage.Data.CRE.Transactional;
using Xunit;

namespace Sage.Windows.Forms.CRE.Shared.Tests
{
    public class StandardExceptionHandlerTests
    {
        private readonly StandardExceptionHandler _handler = new StandardExceptionHandler("Posting");
        private bool _handled;

        private Shown Handle(Exception ex)
        {
            // The result goes into a field because Shown.While takes an Action, which cannot
            // return a value.
            return Shown.While(() => _handled = _handler.HandleException(ex));
        }

        [Fact]
        public void ExpectedExceptionsAreShownWithTheCaption()
        {
            foreach (Exception ex in new Exception[] { new DataException("No rows."), new ConstraintException("Duplicate."), new SecurityException("Denied.") })
            {
                Shown shown = Handle(ex);

                Assert.True(_handled);
                Assert.Same(ex, _handler.Exception);
                Assert.Equal(new[] { "Posting" }, shown.Captions);
                Assert.Equal(new[] { ex.Message }, shown.Texts);
                Assert.Contains("StandardExceptionHandler: handled exception", shown.Trace);
                // " Error: " marks an error-level trace event; a shown exception must not produce
                // one.
                Assert.DoesNotContain(" Error: ", shown.Trace);
            }
        }

        [Fact]
        public void DataLayerErrorsAreShownInTheTextsOfTheResources()
        {
            // The text is built from the operation and the object description. With an empty
            // description the sentence ends at "completed", and with no operation only the
            // exception message is shown.
            Assert.Equal(new[] { "The Post operation could not be completed for invoice 7.\n\nLocked out." },
                Handle(new TSMarshalDataException("Locked out.", "Post", "invoice 7", tsErrorCodes.tsCannotLock)).Texts);
            Assert.Equal(new[] { "The Post operation could not be completed.\n\nLocked out." },
                Handle(new TSMarshalDataException("Locked out.", "Post", "", tsErrorCodes.tsCannotLock)).Texts);
            Assert.Equal(new[] { "Locked out." },
                Handle(new TSMarshalDataException("Locked out.", null, "invoice 7", tsErrorCodes.tsCannotLock)).Texts);
        }

        [Fact]
        public void OnlyLockAndDeadlockOfTheDataLayerAreShownAndTheRestLogged()
        {
            Shown shown = Handle(new TSMarshalDataException("Busy.", null, "", tsErrorCodes.tsTransactionDeadlock));
            Assert.True(_handled);
            Assert.Equal(new[] { "Busy." }, shown.Texts);
            Assert.DoesNotContain(" Error: ", shown.Trace);

            shown = Handle(new TSMarshalDataException("Bad key.", "Post", "", tsErrorCodes.tsGeneralError));
            Assert.False(_handled);
            Assert.Empty(shown.Texts);
            Assert.Contains("StandardExceptionHandler: unhandled exception", shown.Trace);
            // The unhandled exception is written as an error-level trace event with id 0, carrying
            // the full exception type name and its message.
            Assert.Contains(" Error: 0 : Sage.Data.CRE.Transactional.TSMarshalDataException: Bad key.", shown.Trace);
        }

        [Fact]
        public void AnExpectedInnerExceptionIsFoundAndShown()
        {
            ConstraintException inner = new ConstraintException("Duplicate.");
            Shown shown = Handle(new InvalidOperationException("Save failed.", inner));

            Assert.True(_handled);
            // The handler searches the inner exceptions and keeps the expected one it found, not
            // the outer one.
            Assert.Same(inner, _handler.Exception);
            Assert.Equal(new[] { "Duplicate." }, shown.Texts);
            Assert.Contains("    Inner: ConstraintException: Duplicate.", shown.Trace);
        }

        [Fact]
        public void OutOfMemoryIsNeverShown()
        {
            // Out of memory is not shown even though its inner exception is one that would be.
            Shown shown = Handle(new OutOfMemoryException("Full.", new DataException("No rows.")));

            Assert.False(_handled);
            Assert.Empty(shown.Texts);
        }

        [Fact]
        public void TheParameterlessHandlerTakesTheDefaultCaption()
        {
            Assert.Equal(new[] { "Application Error" }, Shown.While(() => new StandardExceptionHandler().HandleException(new DataException("No rows."))).Captions);
        }
    }
}
