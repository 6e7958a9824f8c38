using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Configurator.Enums;
using Configurator.ImportExport;
using Configurator.ImportExport.ConfigReverse;
using Configurator.Interfaces;
using Configurator.Model;
using Configurator.SchemeEditor;
using Renlenor.Controls.SchemeEditor;

namespace Configurator.SchemeEditor
{
    public static class Fb32Decompiler
    {
        public static List<BodyFB> Decompile(byte[] binary)
        {
            // Bytes 0-1 hold the total size big-endian, capped at the array length, and bytes 2-3
            // hold the header size. The header spans [4, 4+sizeHeader) and the body [7+sizeHeader,
            // 7+sizeHeader+sizeBody). With sizeHeader 10, the body starts at 17 and sizeBody is
            // size - 19.
            int size = Math.Min((binary[0] << 8) + binary[1], binary.Length);
            int sizeHeader = (binary[2] << 8) + binary[3];
            int sizeBody = size - (sizeHeader + 9);

            List<BodyFB> allFB = new List<BodyFB>();

            // The three bytes between the two sections fail the test below and are stepped over
            // one at a time. After a block, the inner loop leaves i on its 0xFF terminator, and
            // the increment moves to the next type code.
            for (int i = 4; i < 7 + sizeHeader + sizeBody; i++)
            {
                if ((i >= 4 && i < 4 + sizeHeader) || (i >= 7 + sizeHeader && i < 7 + sizeHeader + sizeBody))
                {
                    int codeFB = (binary[i] << 8) + binary[i + 1];
                    // Header blocks are read as non-runtime and body blocks as runtime.
                    bool IsRuntime = i < 4 + sizeHeader ? false : true;
                    List<FBTemplateVM> findFB = App.FbTemplates.Where(v => v.FbType == codeFB).Where(v => v.IsRuntime == IsRuntime).ToList();
                    List<BodyLegs> listInput = new List<BodyLegs>();

                    byte numLegs = 0;

                    // Moves past the 2-byte type code. Every block yields at least one leg,
                    // because the terminator is checked only after a leg is read.
                    i = i + 2;
                    do
                    {
                        //проверяем на ошибку
                        bool error = (binary[i] & 0x4) == 0x4;
                        //находим тип регистра
                        int bufType = (binary[i] & 0x03);
                        // The descriptor byte holds the register type in bits 0-1, the error flag
                        // in bit 2 and the data type in bits 5-7. For example, 0x42 is an Output
                        // of UINT_16 with no error. Data type codes 6 and 7 leave BIT.
                        double valueConst = 0;
                        RegType regType = RegType.Const;
                        DataType dataType = DataType.BIT;
                        int errVal = 0;
                        string arrayValues = null;
                        switch (bufType)
                        {
                            case 0:
                                regType = RegType.Const;
                                break;
                            case 1:
                                regType = RegType.Input;
                                break;
                            case 2:
                                regType = RegType.Output;
                                break;
                            case 3:
                                regType = RegType.Variable;
                                break;
                        }
                        int bufData = (binary[i] >> 5);
                        i = i + 1;
                        switch (bufData)
                        {
                            case 0: dataType = DataType.BIT; break;
                            case 1: dataType = DataType.UINT_08; break;
                            case 2: dataType = DataType.UINT_16; break;
                            case 3: dataType = DataType.UINT_32; break;
                            case 4: dataType = DataType.FLOAT; break;
                            case 5: dataType = DataType.TIME; break;
                        }
                        if (!error)
                        {
                            // Constant width follows the data type: BIT and UINT_08 take 1 byte,
                            // UINT_16 takes 2, and UINT_32, TIME and FLOAT take 4, all big-endian.
                            // UINT_16 bytes 0x01 0x2C give 300. A code above 5 reads nothing and
                            // leaves 0.
                            if (regType == RegType.Const)
                            {
                                switch (bufData)
                                {
                                    case 0:
                                        {
                                            valueConst = binary[i];
                                            i = i + 1;
                                            break;
                                        }
                                    case 1:
                                        {
                                            valueConst = binary[i];
                                            i = i + 1;
                                            break;
                                        }
                                    case 2:
                                        {
                                            valueConst = (binary[i] * 256) + binary[i + 1];
                                            i = i + 2;
                                            break;
                                        }
                                    case 3:
                                        {
                                            valueConst = (uint)((binary[i] << 24) + (binary[i + 1] << 16) + (binary[i + 2] << 8) + binary[i + 3]);
                                            i = i + 4;
                                            break;
                                        }
                                    case 5:
                                        {
                                            valueConst = (uint)((binary[i] << 24) + (binary[i + 1] << 16) + (binary[i + 2] << 8) + binary[i + 3]);
                                            i = i + 4;
                                            break;
                                        }
                                    // The four bytes are assembled into an int whose bits are
                                    // reinterpreted as a float, not converted numerically.
                                    case 4:
                                        {
                                            // IEEE-754 single из 4 байт big-endian
                                            valueConst = BitConverter.ToSingle(BitConverter.GetBytes((binary[i] << 24) + (binary[i + 1] << 16) + (binary[i + 2] << 8) + binary[i + 3]), 0);
                                            i = i + 4;
                                            break;
                                        }
                                    default:
                                        break;

                                }
                            }
                            else
                            {
                                // A non-constant leg carries a 2-byte register address in the
                                // value slot.
                                valueConst = ((binary[i] * 256) + binary[i + 1]);
                                i = i + 2;
                            }
                        }
                        else if (regType == RegType.Const)
                        {
                            // массив-константа: [длина][значения]
                            errVal = (binary[i] * 256) + binary[i + 1];
                            // An error flag on a constant marks an array: a 2-byte element count,
                            // then that many elements of DataSize bytes each, all of which i jumps
                            // past.
                            arrayValues = ConstArray(binary, i + 2, errVal, dataType);
                            i = i + 2 + errVal * new FBValueType { DataType = dataType }.DataSize;
                        }
                        else
                        {
                            // An error flag on a non-constant leg means a 2-byte error value
                            // followed by the 2-byte address.
                            errVal = (binary[i] * 256) + binary[i + 1];
                            valueConst = ((binary[i + 2] * 256) + binary[i + 3]);
                            i = i + 4;
                        }


                        // Legs are numbered from 1 in reading order.
                        numLegs++;
                        listInput.Add(new BodyLegs(dataType, regType, error, numLegs, valueConst, errVal) { Values = arrayValues });

                    } while (binary[i] != 0xFF);

                    BodyFB fb = new BodyFB(codeFB, IsRuntime, listInput);
                    allFB.Add(fb);

                }
            }

            return allFB;
        }

        /// <summary>
        /// Значения массива-константы (big-endian, как их пишет FB32Compiler) через пробел - так их читает Variant.ToArray (время - секундами с 1970 года)
        /// </summary>
        private static string ConstArray(byte[] binary, int i, int count, DataType dataType)
        {
            // Each element takes DataSize bytes, read big-endian into a uint. FLOAT bits are
            // reinterpreted and formatted round-trip with "R". For UINT_16 with count 2, bytes 00
            // 05 01 00 give "5 256"; a count of 0 gives an empty string.
            var size = new FBValueType { DataType = dataType }.DataSize;
            return string.Join(" ", Enumerable.Range(0, count).Select(k =>
            {
                uint v = 0;
                for (var b = 0; b < size; b++)
                    v = (v << 8) + binary[i + k * size + b];
                return dataType == DataType.FLOAT ? BitConverter.ToSingle(BitConverter.GetBytes(v), 0).ToString("R") : v.ToString();
            }));
        }


        public static void Decompile(byte[] binary, ISchemeVM model)
        {
            List<BodyFB> fbs = Decompile(binary);

            for (int i = 0; i < fbs.Count; i++)
            {
                var itemFB = fbs[i];
                var inputs = itemFB.Input;
                var outputs = itemFB.Output;
                // Blocks with FbType 0 are skipped. The second OrderBy is a stable sort, so the
                // result is ordered by IsRuntime first and by Order within each group, matching
                // the header-then-body order of decoding. The model must hold at least as many
                // such blocks as were decoded. The list is rebuilt on every pass.
                List<SchemeItemVM> listFB = model.FBs.Where(v=>v.FbType != 0).OrderBy(v => v.Order).OrderBy(v=>v.IsRuntime).ToList();
                var fb = listFB[i];
                // j runs over the model block's inputs, so the decoded block needs at least as
                // many input legs. Constants go to CurrentValue, as the joined array string when
                // the decoded leg is an array. Other legs take their value as an address.
                for (int j = 0; j < fb.Inputs.Count(); j++)
                {
                    if (inputs[j].RegType == RegType.Const)
                        fb.Inputs.ElementAt(j).CurrentValue = fbs[i].Input[j].IsArray ? (Variant)fbs[i].Input[j].Values : (Variant)fbs[i].Input[j].Value;
                    else
                        fb.Inputs.ElementAt(j).Adress = (ushort)fbs[i].Input[j].Value;
                }
                for (int j = 0; j < fb.Outputs.Count(); j++)
                {
                    // Output values are taken as addresses and cast to ushort.
                    fb.Outputs.ElementAt(j).Adress = (ushort)outputs[j].Value;
                }
            }
            // A leg with neither an address nor a preferred address takes the address of the point
            // at the other end of the first line that starts at it. Legs with no such line stay
            // unaddressed.
            foreach (var fb in model.FBs)
            {
                foreach (var leg in fb.AllLegs)
                {
                    if ((!leg.Adress.HasValue) && string.IsNullOrWhiteSpace(leg.PreferredAddress))
                    {
                        var line = model.ConnectionLines.Values.FirstOrDefault(v => v.SourcePoint == leg) as LineVM;
                        if (line != null && line.DestinationPoint is ConnectionPointVM)
                        {
                            leg.Adress = (line.DestinationPoint as ConnectionPointVM).Adress;
                        }
                    }
                }
            }
        }
    }
}
