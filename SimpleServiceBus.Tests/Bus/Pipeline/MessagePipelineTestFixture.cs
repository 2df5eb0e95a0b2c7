/*
 * Checks three things about MessagePipeline. It runs its components in the order given and skips a
 * disabled one. It stops after a component sets AbortMessageProcessing. It is the current receive
 * pipeline only until it is disposed. Each RecordingComponent writes its name into one shared list
 * and sets the abort flag from its own Abort field, so the list shows exactly which components
 * ran.
 */
using System.Collections.Generic;
using NUnit.Framework;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.Pipeline;
using SimpleServiceBus.Bus.Pipeline.PipelineComponents;

namespace SimpleServiceBus.Tests.Bus.Pipeline
{
    [TestFixture]
    public class MessagePipelineTestFixture
    {
        [Test]
        public void Runs_Enabled_Components_In_Order_Until_One_Aborts()
        {
            var ran = new List<string>();
            var pipeline = new MessagePipeline();
            // The endpoint is null because these components never touch it, and only the Receive
            // direction is registered as current.
            pipeline.Initialize(new MessageEnvelope(), null, PipelineDirection.Receive,
                                new RecordingComponent("first", ran),
                                new RecordingComponent("disabled", ran) { Enabled = false },
                                new RecordingComponent("aborting", ran) { Abort = true },
                                new RecordingComponent("after abort", ran));

            using (pipeline)
            {
                Assert.That(MessagePipeline.GetCurrentPipeline(PipelineDirection.Receive), Is.SameAs(pipeline));
                pipeline.ProcessMessage();
            }

            // "disabled" never ran, and "after abort" was cut off by the flag that "aborting" set.
            Assert.That(ran, Is.EqualTo(new[] { "first", "aborting" }));
            // Leaving the using block disposes the pipeline, which clears it as the current
            // receive pipeline.
            Assert.That(MessagePipeline.GetCurrentPipeline(PipelineDirection.Receive), Is.Null);
        }

        private class RecordingComponent : PipelineComponentBase
        {
            private readonly string _name;
            private readonly List<string> _ran;
            public bool Abort;

            public RecordingComponent(string name, List<string> ran)
            {
                _name = name;
                _ran = ran;
            }

            protected override void ProcessMessage(MessageEnvelope messageEnvelope, IMessageContext context)
            {
                _ran.Add(_name);
                // Every component writes the flag, so the non-aborting ones set it to false
                // explicitly.
                context.AbortMessageProcessing = Abort;
            }
        }
    }
}
