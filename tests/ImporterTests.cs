using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Configurator.Enums;
using Configurator.FbCompiler;
using Configurator.ImportExport;
using Configurator.Model.M12;
using Configurator.NewModel;
using Newtonsoft.Json;
using Xunit;

namespace Configurator.Tests
{
  /// <summary>
  /// Загрузка файлов и импорт контейнера M12 через Importer
  /// </summary>
  public class ImporterTests : IDisposable
  {
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "cfgtests_" + Guid.NewGuid().ToString("N"));

    public ImporterTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    private string Write(string name, string content)
    {
      var file = Path.Combine(_dir, name);
      File.WriteAllBytes(file, Encoding.Default.GetBytes(content));
      return file;
    }

    [Fact]
    public void LoadsTemplate()
    {
      var file = Write("t.fb32tmpl",
        "<TemplateFB xmlns=\"http://schemas.datacontract.org/2004/07/Configurator.NewModel\" xmlns:a=\"aaa\">" +
        "<Code>12</Code><Inputs><a:TemplateInput><a:ArraySize>1</a:ArraySize><a:DataType>FLOAT</a:DataType>" +
        "<a:DefaultValue>0.5</a:DefaultValue><a:Name>In1</a:Name><a:Order>1</a:Order></a:TemplateInput></Inputs>" +
        "<IsRuntime>true</IsRuntime><Name>PID</Name>" +
        "<Outputs><a:TemplateOutput><a:DataType>UINT_16</a:DataType><a:Name>Out1</a:Name><a:PreferedTemplate>rh:10</a:PreferedTemplate></a:TemplateOutput></Outputs>" +
        "<Variables><a:TemplateVariable><a:Name>V</a:Name></a:TemplateVariable></Variables></TemplateFB>");

      string error;
      var t = Importer.LoadTemplate(file, out error);

      Assert.Null(error);
      Assert.Equal(new object[] { "PID", 12, true }, new object[] { t.Name, t.Code, t.IsRuntime });
      var input = t.Inputs.Single();
      Assert.Equal(new object[] { "In1", DataType.FLOAT, (byte)1, "0.5" }, new object[] { input.Name, input.DataType, input.Order, input.DefaultValue });
      Assert.Equal("rh:10", t.Outputs.Single().PreferedAddress);
      Assert.Equal("V", t.Variables.Single().Name);
    }

    [Fact]
    public void LoadsSchemeJson()
    {
      var file = Write("s.fb32scheme",
        "{\"Address\":7,\"ExecuteFrequency\":10,\"ControllerType\":1,\"Templates\":[],\"Fbs\":[{\"Name\":\"FB1\",\"Order\":2.0," +
        "\"Inputs\":[{\"Name\":\"In1\",\"DataType\":4,\"Output\":\"Gen¦Out\",\"DefaultValue\":\"1.5\",\"ArraySize\":1," +
        "\"LinkOutput\":{\"SourceFbName\":\"Gen\",\"SourceFbOrder\":1.0,\"SourceLegName\":\"Out\",\"PathPoints\":[\"10,20\",\"30,40\"]}}]," +
        "\"Outputs\":[{\"Name\":\"Out1\",\"Address\":\"rh:10\",\"HumanName\":\"T\",\"Flags\":2}],\"Variables\":[{\"PreferedAddress\":\"12\"}]}]}");

      string error;
      var s = Importer.LoadSchemeJson(file, out error);

      Assert.Null(error);
      Assert.Equal(new object[] { 7u, (byte?)10, EControllerType.Mega12 }, new object[] { s.Address, s.ExecuteFrequency, s.ControllerType });
      var fb = s.Fbs.Single();
      var link = fb.Inputs.Single().LinkOutput;
      Assert.Equal(new object[] { "Gen", 1.0, "Out" }, new object[] { link.SourceFbName, link.SourceFbOrder, link.SourceLegName });
      Assert.Equal(new[] { new Point(10, 20), new Point(30, 40) }, link.PathPoints);
      Assert.Equal(new object[] { "rh:10", "T", (byte)2 }, new object[] { fb.Outputs.Single().Address, fb.Outputs.Single().HumanName, fb.Outputs.Single().Flags });
      Assert.Equal("12", fb.Variables.Single().PreferedAddress);
    }

    [Fact]
    public void SchemeJsonKeepsVariableIds() // written as Exporter.DoExportSchema writes it
    {
      var template = new TemplateFB { Id = Guid.NewGuid(), Inputs = new TemplateInput[0], Outputs = new TemplateOutput[0],
        Variables = new[] { new TemplateVariable { Id = Guid.NewGuid(), Name = "V" } } };
      var fb = new FB(template);

      string error;
      var s = Importer.LoadSchemeJson(Encoding.Default.GetBytes(JsonConvert.SerializeObject(new NewSchemeModel(new List<FB> { fb }))), out error);

      Assert.Null(error);
      Assert.Equal(fb.Variables.Single().Id, s.Fbs.Single().Variables.Single().Id);
    }

    [Fact]
    public void LoadsControllerType()
    {
      var file = Write("c.ctrl", "{\"NetVars\":[{\"Name\":\"Temp\",\"Address\":20,\"AddressMB\":778,\"Index\":74,\"IsSystem\":false,\"DataType\":4,\"ArrayLength\":2,\"Unknown\":1}]}");

      string error;
      var v = Importer.LoadController(file, out error).NetVars.Single();

      Assert.Null(error);
      Assert.Equal(new object[] { "Temp", 20u, 778u, 74u, false, DataType.FLOAT, (ushort)2 },
        new object[] { v.Name, v.Address, v.AddressMB, v.Index, v.IsSystem, v.DataType, v.ArrayLength });
    }

    [Fact]
    public void BrokenFilesGiveAnErrorInsteadOfAModel()
    {
      string e1, e2, e3;
      Assert.Null(Importer.LoadTemplate(Write("t.fb32tmpl", "<TemplateFB"), out e1));
      Assert.Null(Importer.LoadSchemeJson(Write("s.fb32scheme", "{\"Fbs\":["), out e2));
      Assert.Null(Importer.LoadController(Path.Combine(_dir, "missing.ctrl"), out e3));
      Assert.All(new[] { e1, e2, e3 }, e => Assert.False(string.IsNullOrEmpty(e)));
    }

    /// <summary>
    /// Контейнер в том виде, как его пишет M12Compiler.CompileScheme; записи сетевых переменных — в разметке ReadNvInfo
    /// (NetworkVariableVer0 здесь не называется по имени: он есть и в MivotorMinoVel_COM)
    /// </summary>
    [Fact]
    public void ImportsM12Container()
    {
      var cfg = new byte[] { 0x0A, 0x00, 0x02, 0x00, 0xFF, 0xFF, 0x00, 0x00, 0x12, 0x34 };
      var records = new[]
      {
        // [u16 индекс][u8 тип данных << 5][u16 тип значения][u8 длина]полное имя[u8 длина]внутреннее имя[u16 длина массива][значения][u8 флаги]
        new byte[] { 0, 0, 0x40, 0, 0, 4, (byte)'T', (byte)'e', (byte)'m', (byte)'p', 1, (byte)'T', 1, 0, 5, 0, 1 },
        new byte[] { 1, 0, 0x00, 0, 0, 2, (byte)'F', (byte)'l', 0, 3, 0, 1, 0, 1, 3 }
      };
      var nvSection = WithCrc(records.SelectMany(r => r).ToArray());
      var schemeSection = WithCrc(M12Compiler.Compress(Encoding.Default.GetBytes("{\"Address\":9,\"Description\":\"M12\",\"Fbs\":[]}")));

      var sections = new[] { cfg, nvSection, schemeSection };
      var types = new[] { ESectionType.BinaryConfiguration, ESectionType.NetworkVariables, ESectionType.VisualScheme };
      var position = 29 + 16 * sections.Length;
      var file = new byte[12].Concat(Encoding.Default.GetBytes("user")).Concat(new byte[12]).Concat(new[] { (byte)sections.Length }).ToList();
      for (var i = 0; i < sections.Length; i++)
      {
        file.AddRange(new SectionHeaderDescriptionVer0 { Position = position, SectionLength = sections[i].Length, SectionType = types[i] }.GetBytes());
        position += sections[i].Length;
      }
      file.AddRange(sections.SelectMany(s => s));
      var bytes = file.ToArray();
      BitConverter.GetBytes(bytes.Length + 2).CopyTo(bytes, 0);
      bytes = WithCrc(bytes);

      string error;
      var m12 = Importer.LoadM12SchemeBin(bytes, out error);

      Assert.Null(error);
      Assert.Equal(cfg, m12.CfgBin);
      Assert.Equal(records, m12.NetVars.Select(v => v.GetBytes()));
      var nv = m12.NetVars[0];
      Assert.Equal(new object[] { (ushort)0, 0, "Temp", "T", DataType.UINT_16, (ushort)1, (byte)1 },
        new object[] { nv.Index, (int)nv.ValueType, nv.FullName, nv.IntName, nv.DataType, nv.ArraySize, nv.StateFlags });
      nv = m12.NetVars[1];
      Assert.Equal(new object[] { (ushort)1, "Fl", "", DataType.BIT, (ushort)3, (byte)3 }, new object[] { nv.Index, nv.FullName, nv.IntName, nv.DataType, nv.ArraySize, nv.StateFlags });
      Assert.Equal(new object[] { 9u, "M12" }, new object[] { m12.VisualModel.Address, m12.VisualModel.Description });
    }

    private static byte[] WithCrc(byte[] block)
    {
      return block.Concat(BitConverterExt.GetBytesLE(block.CalcCRC16(block.Length))).ToArray();
    }
  }
}
