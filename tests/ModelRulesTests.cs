using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Configurator.Enums;
using Configurator.FbCompiler;
using Configurator.Model;
using Configurator.NewModel;
using Renlenor.Arm.Display.PublishedProperties;
using Renlenor.Controls.SchemeEditor;
using Renlenor.Interfaces.Silverlight.Client.Design;
using Xunit;

namespace Configurator.Tests
{
  /// <summary>
  /// Правила, на которых стоят компиляция, загрузка и импорт
  /// </summary>
  public class ModelRulesTests
  {
    [Fact]
    public void VariantConvertsStringsOfEitherCulture()
    {
      var old = Thread.CurrentThread.CurrentCulture;
      Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
      try
      {
        Assert.Equal(new[] { 1.5, 1.5, 0 }, new[] { new Variant("1,5").AsDouble, new Variant("1.5").AsDouble, new Variant(null).AsDouble });
        Assert.Equal(new[] { -3, 0 }, new[] { new Variant("-3").AsInt, (int)new Variant("-3").AsUInt });
        Assert.Equal(new[] { true, false, true }, new[] { new Variant("True").AsBool, new Variant("0").AsBool, new Variant("2").AsBool });
        Assert.Equal((ushort)12, new Variant("12").AsType(TypeCode.UInt16));
        Assert.Equal(new ushort[] { 1, 2, 3, 0 }, new Variant("1 2;3").ToArray<ushort>(4));
        Assert.Equal(new[] { 0.5f, -2f }, new Variant("0,5; -2").ToArray<float>(2));
        Assert.Equal(new DateTime(1970, 1, 1, 0, 1, 0), new Variant("60").AsType(TypeCode.DateTime));
      }
      finally { Thread.CurrentThread.CurrentCulture = old; }
    }

    [Fact]
    public void VariantComparesByValueAndConvertsNullStrings()
    {
      Variant fromNull = (string)null;
      Assert.NotNull(fromNull);
      Assert.Null((string)fromNull);
      Assert.Null((string)(Variant)null);
      Assert.True(new Variant("5") == (Variant)5.0);
      Assert.True(new Variant("5") != new Variant("6"));
      Assert.False(new Variant(null) == null);
    }

    [Theory]
    [InlineData(RegType.Const, DataType.FLOAT, 1, 4, 4, 0x80)]
    [InlineData(RegType.Output, DataType.UINT_16, 3, 6, 4, 0x46)]
    [InlineData(RegType.Const, DataType.BIT, 5, 5, 7, 0x04)]
    [InlineData(RegType.Variable, DataType.TIME, 1, 4, 2, 0xA3)]
    [InlineData(RegType.Input, DataType.UINT_08, 0, 1, 2, 0x21)]
    public void FbValueTypeSizesAndTypeByte(RegType reg, DataType dt, int len, int dataSize, int packetSize, int typeByte)
    {
      var vt = new FBValueType { RegisterType = reg, DataType = dt, ArrayLen = (ushort)len };
      Assert.Equal(new[] { dataSize, packetSize, typeByte }, new[] { vt.DataSize, vt.PacketDataSize, (byte)vt });
    }

    [Theory]
    [InlineData("FB1¦Out", "FB1", "Out")]
    [InlineData("FB1", "FB1", null)]
    public void LinkFromLegacyForm(string legacy, string fb, string leg)
    {
      var link = new Link(legacy);
      Assert.Equal(new[] { fb, leg }, new[] { link.SourceFbName, link.SourceLegName });
    }

    [Fact]
    public void MemoryManagerAllocatesInPagesAndFindsOverlaps()
    {
      var mm = new MemoryManager();
      var map = new List<LegMapRecord>();
      typeof(MemoryManager).GetMethod("SetMapper", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mm, new object[] { map });
      mm.AddPage("MIVOTORRam", "rd", 0, 512);
      var heap = mm.AddPage("RamHeap", "rh", 512, 1024);

      Assert.Equal(512, heap.AddRegion(null, 4, "a").Start);
      Assert.Equal(516, heap.AddRegion(null, 2, "b").Start);
      Assert.Equal(522, mm.AddRegion("rh", 10, 2, "c").Start);
      Assert.Equal(100, mm.AddRegion(null, 100, 2, "d").Start);
      Assert.Same(heap, mm.GetRegion("c").Page);
      Assert.Equal(new[] { "a", "b", "c", "d" }, map.Select(m => m.Leg));
      Assert.True(mm.Validate());

      mm.AddRegion("rh", 1, 2, "e");
      Assert.False(mm.Validate());
      var errors = new List<string>();
      Assert.False(mm.Validate((s, o1, o2) => errors.Add(string.Format(s, o1, o2))));
      Assert.Contains("Пересечение переменных в памяти a c e.", errors);
      Assert.Throws<IndexOutOfRangeException>(() => mm.AddRegion(null, 5000, 2, "f"));
    }

    [Fact]
    public void UpdateMatchesItemsByTheCompareFunction()
    {
      var list = new List<string[]> { new[] { "a", "1" }, new[] { "b", "1" } };
      IEnumerableExtension.Update(list, new[] { new[] { "a", "2" } }, (o, n) => new[] { o[0], o[1] + n[1] }, (x, y) => x[0] == y[0]);
      Assert.Equal(new[] { "a12" }, list.Select(i => i[0] + i[1]));
    }

    [Fact]
    public void UpdateKeepsAnItemItCannotUpdate()
    {
      var list = new List<string[]> { new[] { "a", "1" } };
      IEnumerableExtension.Update(list, new[] { new[] { "a", "2" } }, (o, n) => { throw new InvalidOperationException(); }, (x, y) => x[0] == y[0]);
      Assert.Equal(new[] { "a1" }, list.Select(i => i[0] + i[1]));
    }

    [Fact]
    public void ExcludeKeepsItemsSharingAKey()
    {
      Assert.Equal(new[] { "a1", "a2" }, new[] { "a1", "a2", "b1" }.Exclude(new[] { "b" }, s => s[0], s => s[0]));
    }

    [Fact]
    public void ToGivesTheDefaultForText()
    {
      Assert.Equal(5, "abc".To(5));
    }

    [Fact]
    public void ToStringArrayReadsBooleansAsWrittenAndStopsAtTheirEnd()
    {
      var tools = typeof(MemoryManager).Assembly; // 002 has classes of the same names
      var bytes = tools.GetType("System.TypeTools").GetMethod("GetValuesBytesFromString").Invoke(null, new object[] { TypeCode.Boolean, new[] { "True", "False" } });
      Assert.Equal("True False", tools.GetType("System.ArrayTools").GetMethod("ToStringArray").Invoke(null, new object[] { bytes, TypeCode.Boolean, 3, 0 }));
    }

    [Fact]
    public void DeletingATemplateTakesItsFbsTheirLinksAndItselfOutOfASchemeNotOpened()
    {
      var a = new TemplateFB { Id = Guid.NewGuid(), Name = "A" };
      var b = new TemplateFB { Id = Guid.NewGuid(), Name = "B" };
      var fromA = new Input { Name = "In", LinkOutput = new Link("A1", 1, "Out") };
      var fromB = new Input { Name = "In", LinkOutput = new Link("B1", 2, "Out") };
      var scheme = new NewSchemeModel(new List<FB>
      {
        new FB { Name = "A1", TemplateId = a.Id, Inputs = new Input[0] },
        new FB { Name = "B1", TemplateId = b.Id, Inputs = new[] { fromA } },
        new FB { Name = "B2", TemplateId = b.Id, Inputs = new[] { fromB } }
      }) { Templates = new[] { a, b } };

      scheme.RemoveTemplateFbs(a.Id);
      Assert.False(scheme.UsesTemplate(a.Id));
      Assert.Equal(new[] { "B1", "B2" }, scheme.Fbs.Select(f => f.Name));
      Assert.Equal(new[] { b }, scheme.Templates);
      Assert.Null(fromA.LinkOutput);
      Assert.NotNull(fromB.LinkOutput);

      scheme.RemoveTemplateFbs(null); // the library cleared
      Assert.Empty(scheme.Fbs);
      Assert.Empty(scheme.Templates);
    }

    private class Dependent : PublishedProperty
    {
      public Dependent(object dependency) { Dependency = dependency; }
      public override bool CanRead => true;
      public override bool CanWrite => true;
      public override bool HasValue => false;
      public override string Name => "Width";
      public override object Value { get; set; }
      public override Type ValueType => typeof(double);
      public override PropertyKind PropertyKind => PropertyKind.PropertyInfo;
      public override object Element => null;
    }

    private class Plain : IPublishedProperty
    {
      public bool CanRead => true;
      public bool CanWrite => true;
      public bool HasValue => false;
      public string Name => "Width";
      public object Value { get; set; }
      public Type ValueType => typeof(double);
      public PropertyKind PropertyKind => PropertyKind.PropertyInfo;
      public object Element => null;
      public event EventHandler<ValueChangedEventArgs> ValueChanged;
      public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    [Fact]
    public void EqualPublishedPropertiesHashAlike()
    {
      var comparer = new IPublishedPropertyComparer();
      IPublishedProperty dependent = new Dependent(new object()), plain = new Plain();
      Assert.True(comparer.Equals(dependent, plain));
      Assert.Equal(comparer.GetHashCode(dependent), comparer.GetHashCode(plain));
    }
  }
}
