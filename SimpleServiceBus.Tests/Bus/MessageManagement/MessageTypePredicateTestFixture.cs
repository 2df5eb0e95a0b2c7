/*
 * Tests that MessageTypePredicate matches an envelope when its body is an instance of the
 * configured type, of a class derived from it, or of a class implementing it as an interface, and
 * rejects unrelated bodies. MakeEnvelope wraps a fresh instance of one of four small types whose
 * hierarchy sets up each case.
 */
using System;
using NUnit.Framework;
using SimpleServiceBus.Bus;
using SimpleServiceBus.Bus.MessageManagement;

namespace SimpleServiceBus.Tests.Bus.MessageManagement
{
    [TestFixture]
    public class MessageTypePredicateTestFixture
    {
        #region Compare

        [Test]
        public void Matches_Exact_Type()
        {
            var subPredicate = new MessageTypePredicate { MessageType=typeof(Sub)};
            Assert.IsTrue(subPredicate.Matches(MakeEnvelope<Sub>()));
            // AllFamilies is the base class of Sub, so a body of the base type does not match a
            // predicate set to the derived type.
            Assert.IsFalse(subPredicate.Matches(MakeEnvelope<AllFamilies>()));
            Assert.IsFalse(subPredicate.Matches(MakeEnvelope<Message_A>()));
            Assert.IsFalse(subPredicate.Matches(MakeEnvelope<Message_B>()));
        }

        [Test]
        public void Matches_Derived_Types()
        {
            var allFamiliesPredicate = new MessageTypePredicate {MessageType = typeof (AllFamilies)};
            // Sub derives from AllFamilies, so a predicate on the base class also accepts subclass
            // bodies.
            Assert.IsTrue(allFamiliesPredicate.Matches(MakeEnvelope<Sub>()));
            Assert.IsTrue(allFamiliesPredicate.Matches(MakeEnvelope<AllFamilies>()));
            Assert.IsFalse(allFamiliesPredicate.Matches(MakeEnvelope<Message_A>()));
            Assert.IsFalse(allFamiliesPredicate.Matches(MakeEnvelope<Message_B>()));
        }

        [Test]
        public void Matches_Interfaces()
        {
            var interfacePredicate = new MessageTypePredicate { MessageType = typeof (IMessageFamily_A) };
            // Sub gets IMessageFamily_A only through AllFamilies, so an interface inherited from a
            // base class still counts.
            Assert.IsTrue(interfacePredicate.Matches(MakeEnvelope<Sub>()));
            Assert.IsTrue(interfacePredicate.Matches(MakeEnvelope<AllFamilies>()));
            Assert.IsTrue(interfacePredicate.Matches(MakeEnvelope<Message_A>()));
            // Message_B implements only IMessageFamily_B, so it falls outside the A family.
            Assert.IsFalse(interfacePredicate.Matches(MakeEnvelope<Message_B>()));
        }

        #endregion

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor, which each test type
        /// has by default.
        /// </summary>
        private static MessageEnvelope MakeEnvelope<T>()
        {
            var body = Activator.CreateInstance(typeof (T));
            return new MessageEnvelope{Body=body};
        }
    }

    /// <summary>
    /// Hierarchy: Sub derives from AllFamilies, which implements both family interfaces, while
    /// Message_A and Message_B each implement one.
    /// </summary>
    [Serializable]
    public class Sub : AllFamilies
    {}

    [Serializable]
    public class AllFamilies : IMessageFamily_A, IMessageFamily_B
    {}

    [Serializable]
    public class Message_A : IMessageFamily_A
    {}

    [Serializable]
    public class Message_B : IMessageFamily_B
    {}
}
