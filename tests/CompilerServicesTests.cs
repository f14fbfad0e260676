/*
 * Checks that an AsyncMethodBuilderAttribute keeps its builder type in one backing field, that the
 * getter reads that field, and that null is accepted. It also checks that two
 * private-implementation static blocks read as all-zero bytes across the sizes of their struct
 * types. Builder types are made by full name through the in-process runtime.
 */
using System;
using System.Linq;
using Il2CppInterop.Runtime.Runtime;
using Il2CppSystem.Runtime.CompilerServices;
using Xunit;

namespace DevilLink2.Tests
{
    public class CompilerServicesTests
    {
        /// <summary>
        /// Wraps the runtime type object found by name, so FullName can be compared as plain text.
        /// </summary>
        static Il2CppSystem.Type TypeNamed(string name) => new Il2CppSystem.Type(InProcessRuntime.TypeObject(name));

        [Fact]
        public void ConstructorStoresTheBuilderTypeThatTheGetterReturns()
        {
            var attribute = new AsyncMethodBuilderAttribute(TypeNamed("Builder.A"));
            Assert.Equal("Builder.A", attribute.BuilderType.FullName);
            Assert.Same(attribute.BuilderType, attribute._BuilderType_k__BackingField);
            // A null builder type is accepted and reads back as null.
            Assert.Null(new AsyncMethodBuilderAttribute((Il2CppSystem.Type)null).BuilderType);
        }

        [Fact]
        public void FieldWriteIsWhatTheGetterReadsBack()
        {
            var attribute = new AsyncMethodBuilderAttribute(TypeNamed("Builder.A"));
            // Writing the field directly must change what the getter returns, which shows the
            // getter reads the field on each call.
            attribute._BuilderType_k__BackingField = TypeNamed("Builder.B");
            Assert.Equal("Builder.B", attribute.BuilderType.FullName);
            attribute._BuilderType_k__BackingField = null;
            Assert.Null(attribute.BuilderType);
        }

        [Fact]
        public unsafe void StaticFieldsReadAsZeroedBlocksOfTheirDeclaredSize()
        {
            var first = _PrivateImplementationDetails_._689B42C8B857427CBC96A6DF5E5517F50A2990C10F1DE21F87FADC97DC78D220;
            // The static value is copied into a local so its address can be taken, and the span
            // views as many bytes as the named struct type declares.
            Assert.True(new ReadOnlySpan<byte>(&first, sizeof(_PrivateImplementationDetails_.ValueTypeNPrivateSealed0)).ToArray().All(b => b == 0));
            var second = _PrivateImplementationDetails_.DDCC1690670E0B68081CC16B9910D3D353912AA38EEC2918A8579FF81B9E4818;
            Assert.Equal(7260, sizeof(_PrivateImplementationDetails_.ValueTypeNPrivateSealed0));
            Assert.Equal(37377, sizeof(_PrivateImplementationDetails_.ValueTypeNPrivateSealed1));
            Assert.True(new ReadOnlySpan<byte>(&second, sizeof(_PrivateImplementationDetails_.ValueTypeNPrivateSealed1)).ToArray().All(b => b == 0));
        }
    }
}
