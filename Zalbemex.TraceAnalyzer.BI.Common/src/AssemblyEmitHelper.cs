/*
 * Builds, on the first call, a public type in a run-only dynamic assembly that forwards trace
 * events to a Trace object. The type's constructor takes a Trace and stores it in a private field.
 * Its OnTraceEvent(object, args) method passes both arguments on to that Trace's
 * OnTraceEvent2Emit. The built type is cached in static fields and returned by every later call.
 */
using System;
using System.Runtime.Remoting;
using System.Reflection;
using System.Threading;
using System.Reflection.Emit;
using Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects;

namespace Zalbemex.TraceAnalyzer.BI.Common
{
    public class AssemblyEmitHelper
    {
        static System.Reflection.Emit.AssemblyBuilder asmBuilder;
        static System.Reflection.Emit.ModuleBuilder modBuilder;

        static Type type;

        /// <summary>
        /// The event-args type shapes OnTraceEvent's second parameter only on the first call; later
        /// calls return the cached type whatever argument is passed.
        /// </summary>
        public static Type GetTraceEventBridgeType(Type typeTraceEventArgs)
        {
            if (asmBuilder == null)
            {
                AssemblyName asmName = new AssemblyName();
                asmName.Name = "TraceEventBridge";

                AppDomain currentDomain = Thread.GetDomain();
                asmBuilder = currentDomain.DefineDynamicAssembly(asmName, AssemblyBuilderAccess.Run);
                modBuilder = asmBuilder.DefineDynamicModule(asmName.Name);

                System.Reflection.Emit.TypeBuilder typeBuilder = modBuilder.DefineType("TraceEventBridgeType", TypeAttributes.Public);

                Type tTrace = typeof(Common.SchemaObjects.Trace);
                FieldBuilder field = typeBuilder.DefineField("_trace", tTrace, FieldAttributes.Private);

                Type tObject = System.Type.GetType("System.Object");
                ConstructorInfo defaultConstructorBaseType = tObject.GetConstructor(new Type[] { });

                ConstructorBuilder constructor = typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new Type[] { tTrace });
                ILGenerator constructorIL = constructor.GetILGenerator();
                constructorIL.Emit(OpCodes.Ldarg_0); // load the this pointer onto the stack
                // The emitted constructor must run Object's parameterless constructor on this
                // before the field is stored.
                constructorIL.Emit(OpCodes.Call, defaultConstructorBaseType); // call the default object constructor to init  the this pointer

                constructorIL.Emit(OpCodes.Ldarg_0); // load the this pointer onto the stack
                constructorIL.Emit(OpCodes.Ldarg_1); // load 1st arg
                // The constructor's first argument is the Trace, stored in _trace for OnTraceEvent
                // to use.
                constructorIL.Emit(OpCodes.Stfld, field); //set _trace
                constructorIL.Emit(OpCodes.Ret);

                // The (object, args) parameters give the method the shape of a standard event
                // handler.
                MethodBuilder myMethod = typeBuilder.DefineMethod("OnTraceEvent", MethodAttributes.Public, typeof(void), new Type[] { typeof(object), typeTraceEventArgs });
                ILGenerator ilgen = myMethod.GetILGenerator();
                ilgen.Emit(OpCodes.Ldarg_0); //this
                ilgen.Emit(OpCodes.Ldfld, field);
                ilgen.Emit(OpCodes.Ldarg_1);
                ilgen.Emit(OpCodes.Ldarg_2);
                // The stack holds _trace, the sender and the event args, so OnTraceEvent2Emit is
                // called on the stored Trace with both handler arguments.
                ilgen.Emit(OpCodes.Call, tTrace.GetMethod("OnTraceEvent2Emit"));
                ilgen.Emit(OpCodes.Ret);

                type = typeBuilder.CreateType();
            }

            return type;
        }
    }
}
