/*
 * Builds data point definitions from values passed in directly, filling the inherited identity,
 * instance count, version, range and behavior fields, and also keeping the raw type byte and the
 * default value. One constructor derives Type from a type byte through the frame handler and keeps
 * that byte. The other takes a Type directly, sets the type byte to zero and leaves DefaultString
 * unset.
 */
using System;

namespace ComLib.Mock
{
    public class DataPointDefinitionMock : DataPointDefinition
    {
        public byte TypeEnum { get; }

        public uint DefaultValue { get; }

        public string DefaultString { get; }

        public DataPointDefinitionMock(ComLib.DataPoint.DpId parameterId, int version, int instance, byte type, int min, int max,
            uint defaultValue, string defaultString, DpBehavior accessor)
        {
            ParameterId = parameterId;
            NoOfInstances = instance;
            Version = version;

            TypeEnum = type;
            // The raw byte stays available in TypeEnum, and the base Type gets the mapped value.
            Type = Frame.FrameHandler.GetTypeFromByte(type);

            Min = min;
            Max = max;

            DefaultValue = defaultValue;
            DefaultString = defaultString;

            Behavior = accessor;
        }

        public DataPointDefinitionMock(ComLib.DataPoint.DpId parameterId, int version, int instance, Type type, int min, int max, uint defaultValue,
            DpBehavior accessor)
        {
            ParameterId = parameterId;
            NoOfInstances = instance;
            Version = version;

            TypeEnum = 0;
            Type = type;

            Min = min;
            Max = max;

            DefaultValue = defaultValue;

            Behavior = accessor;
        }
    }
}
