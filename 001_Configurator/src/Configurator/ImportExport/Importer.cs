using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Configurator.Model.FB32;
using Configurator.Model.M12;
using Configurator.MainControls.Controls;
using MinoVel.Entities;
using Configurator.NewModel;
using Newtonsoft.Json;
using Renlenor.Controls.SchemeEditor;
using System.Windows;
using Configurator.ImportExport.ConfigReverse;
using Configurator.FbCompiler;

namespace Configurator.ImportExport
{
  public static class Importer
  {
    /// <summary>
    /// Deserializes a TemplateFB from the file with DataContractSerializer. If reading throws, the
    /// result is null and error names the file. If the root object is of another type, the `as`
    /// cast also gives null, but error stays null. The stream is closed in finally whether or not
    /// reading succeeded.
    /// </summary>
    public static TemplateFB LoadTemplate(string file, out string error)
    {
      error = null;
      TemplateFB result = null;

      FileStream fileStream = File.OpenRead(file);
      try
      {
        result = new DataContractSerializer(typeof(TemplateFB)).ReadObject(fileStream) as TemplateFB;
      }
      catch (Exception e)
      {
        error = "Ошибка загрузки шаблона " + file + ": " + e.Message;
      }
      finally
      {
        fileStream.Close();
      }

      return result;
    }

    /// <summary>
    /// Same pattern as LoadTemplate, for a NewSchemeModel stored as DataContract XML.
    /// </summary>
    public static NewSchemeModel LoadSchemeXml(string file, out string error)
    {
      error = null;
      NewSchemeModel result = null;

      FileStream stream = File.OpenRead(file);
      try
      {
        result = new DataContractSerializer(typeof(NewSchemeModel)).ReadObject(stream) as NewSchemeModel;
      }
      catch (Exception ex)
      {
        error = "Ошибка загрузки схемы " + file + ": " + ex.Message;
      }
      finally
      {
        stream.Close();
      }

      return result;
    }

    /// <summary>
    /// Decodes the bytes with Encoding.Default, the system's default code page, and parses them
    /// with Json.NET. On failure, error is only the exception message, so callers that know the
    /// source add their own prefix.
    /// </summary>
    public static NewSchemeModel LoadSchemeJson(byte[] bcontent, out string error)
    {
      error = null;
      NewSchemeModel result = null;

      try
      {
        var content = Encoding.Default.GetString(bcontent);
        result = JsonConvert.DeserializeObject<NewSchemeModel>(content);
      }
      catch (Exception ex)
      {
        error = ex.Message;
      }
      return result;
    }

    /// <summary>
    /// Reads the whole file into memory and passes it to the byte overload, which sets error
    /// itself. This catch only runs for exceptions raised outside that call, such as read failures,
    /// and it replaces error with a file-qualified message.
    /// </summary>
    public static NewSchemeModel LoadSchemeJson(string file, out string error)
    {
      NewSchemeModel result = null;

      FileStream fileStream = File.OpenRead(file);
      try
      {
        var content = new byte[fileStream.Length];
        fileStream.Position = 0;
        fileStream.Read(content, 0, content.Length);

        result = LoadSchemeJson(content, out error);
      }
      catch (Exception ex)
      {
        error = "Ошибка загрузки схемы " + file + ": " + ex.Message;
      }
      finally
      {
        fileStream.Close();
      }

      return result;
    }

    /// <summary>
    /// Reads the whole file, closes it in finally, then passes the bytes to LoadM12SchemeBin for
    /// version dispatch and parsing.
    /// </summary>
    public static M12SchemeModel LoadSchemeBin(string file, out string error)
    {
      error = null;
      byte[] content = null;

      FileStream fileStream = File.OpenRead(file);

      try
      {
        content = new byte[fileStream.Length];
        fileStream.Position = 0;
        fileStream.Read(content, 0, content.Length);
      }
      catch (Exception e)
      {
        error = "Ошибка чтения файла " + file + ": " + e.Message;
        return null;
      }
      finally
      {
        fileStream.Close();
      }

      if (content == null)
      {
        error = "Ошибка чтения файла " + file + ": файл пустой.";
        return null;
      }

      return LoadM12SchemeBin(content, out error);
    }

    /// <summary>
    /// Bytes 4–7 of the image hold the format version, read with BitConverter in machine byte
    /// order. For example, the bytes 00 00 00 00 give version 0 and go to LoadConfigVer0. Any other
    /// value returns null with an unsupported-version message.
    /// </summary>
    public static M12SchemeModel LoadM12SchemeBin(byte[] bcontent, out string error)
    {
      error = null;
      if (bcontent == null)
      {
        error = "Ошибка чтения кофнигурации : конфигурация пуста.";
        return null;
      }

      var version = BitConverter.ToUInt32(bcontent.Skip(4).Take(4).ToArray(), 0);

      switch (version)
      {
        case 0:
          return LoadConfigVer0(bcontent, out error);
        default:
          error = "Ошибка загрузки конфигурации: неподдерживаемая версия конфигурации.";
          return null;
      }
    }

    /// <summary>
    /// Parses a version 0 image in two steps: it reads the section header table, then slices each
    /// section out of the byte array by its Position and SectionLength. Section types not listed in
    /// the switch are skipped. If a type appears twice, the later section overwrites the earlier
    /// one.
    /// </summary>
    private static M12SchemeModel LoadConfigVer0(byte[] bytes, out string errors)
    {
      errors = null;
      var ret = new M12SchemeModel();

      // The fixed header fields add up to 4+4+4+16 = 28 bytes, so offset 28 is the section count
      // byte.
      int pos = 28; // [u32 длина][u32 версия = 0][u32 дата][16 байт пользователь][u8 число секций]
      int i;

      var numberSections = bytes[pos];
      int psection = pos + 1;

      var hdrs = new List<SectionHeaderDescriptionVer0>();


      // Headers are 16 bytes each and start right after the count byte. With three sections, they
      // are read at offsets 29, 45 and 61.
      for (i = 0; i < numberSections; i++)
        hdrs.Add(SectionHeaderDescriptionVer0.FromBytes(bytes, psection + i * 16));

      foreach (var hdr in hdrs)
      {
        var section = bytes.Skip(hdr.Position).Take(hdr.SectionLength).ToArray();

        switch (hdr.SectionType)
        {
          case ESectionType.BinaryConfiguration:
            ret.CfgBin = section;
            break;
          case ESectionType.NetworkVariables:
            ret.NetVars = new List<NetworkVariableVer0>();
            ushort id = 0;
            int offset = 0;
            // Each call sets offset, and the loop stops once offset reaches the last two bytes of
            // the section. Variables get ids 0, 1, 2 and so on, in the order they are read.
            while (offset < section.Length - 2)
              ret.NetVars.Add(NetworkVariableVer0.FromBytes(section, id++, out offset));
            break;
          case ESectionType.VisualScheme:
            // Only this section writes errors, so a JSON parse failure here is what callers see.
            // The other sections leave errors null.
            ret.VisualModel = LoadSchemeJson(M12Compiler.Decompress(section.Take(section.Length - 2).ToArray()), out errors); // без CRC
            break;
        }
      }

      return ret;
    }


    public static NewSchemeModel LoadFb32SchemeBin(byte[] config, out string error)
    {

      var result = new List<FB>();
      error = null;

      List<BodyFB> fbNetworkDecompile = new List<BodyFB>();
      fbNetworkDecompile = Configurator.SchemeEditor.Fb32Decompiler.Decompile(config);

      #region Восстановление ФБ

      for (int iterFb = 0; iterFb < fbNetworkDecompile.Count; iterFb++)
      {
        var currentFb = fbNetworkDecompile[iterFb];
        FB sourceFromXml = null;
        List<FBTemplateVM> foundedFbTemplatesByTypeAndIsRunTime = App.FbTemplates.Where(v => v.FbType == currentFb.CodeFb && v.IsRuntime == currentFb.IsRunTime).ToList();

        var first = foundedFbTemplatesByTypeAndIsRunTime.FirstOrDefault();
        if (first == null)
        {
          error = "Не найден шаблон ФБ с кодом " + currentFb.CodeFb + (currentFb.IsRunTime ? " (исполняемый)" : " (ввода-вывода)");
          return null;
        }

        List<BodyLegs> currentFbInputList = currentFb.Input;
        List<BodyLegs> currentFbOutputList = currentFb.Output;

        // Candidates are tried in catalogue order. Legs are compared by position, and a leg fails
        // only when both its Order and its DataType differ from the template's leg. A template
        // with fewer legs than the body is rejected outright.
        foreach (FBTemplateVM tmpl in foundedFbTemplatesByTypeAndIsRunTime)
        {

          var agree = true;
          sourceFromXml = new FB(tmpl.GetDTO());
          var templateInputs = sourceFromXml.Inputs.ToList();
          var templateOutput = sourceFromXml.Outputs.ToList();

          for (int iter = 0; iter < currentFbInputList.Count(); iter++)
          {
            if (iter >= templateInputs.Count)
            {
              agree = false;
              break;
            }
            if (currentFbInputList[iter].Order != tmpl.AllInputs.FirstOrDefault(v => v.Id == templateInputs[iter].TemplateInputId).Order)
            {
              if (currentFbInputList[iter].DataType != templateInputs[iter].DataType)
              {
                agree = false;
                break;
              }
            }
          }
          // The `agree` condition means outputs are only checked for a candidate whose inputs
          // already matched.
          for (int iter = 0; agree && iter < currentFbOutputList.Count(); iter++)
          {
            if (iter >= templateOutput.Count)
            {
              agree = false;
              break;
            }
            if (currentFbOutputList[iter].Order != tmpl.AllOutputs.FirstOrDefault(v => v.Id == templateOutput[iter].TemplateOutputId).Order)
            {
              if (currentFbOutputList[iter].DataType != templateOutput[iter].DataType)
              {
                agree = false;
                break;
              }
            }
          }
          if (agree)
            break;
          // ни один шаблон не подошёл по ногам — берём первый
          sourceFromXml = new FB(first.GetDTO());
        }
        result.Add(sourceFromXml);
        // The block is appended before renaming, so UniqueFbName sees it among the existing names.
        UniqueFbName(sourceFromXml, result);
      }

      #endregion

      #region Наименование выходов, установка значений по умолчанию

      for (int iFb = 0; iFb < fbNetworkDecompile.Count; iFb++)
      {
        var currentFb = fbNetworkDecompile[iFb];
        FB newFbFromXml = result[iFb];
        List<BodyLegs> currentFbInputList = currentFb.Input;
        List<BodyLegs> currentFbOutputList = currentFb.Output;

        //Установка адресов выходов
        for (int iter = 0; iter < currentFbOutputList.Count(); iter++)
        {
          newFbFromXml.Outputs.ElementAt(iter).Address = currentFbOutputList[iter].Value.ToString();
          newFbFromXml.Outputs.ElementAt(iter).DataType = currentFbOutputList[iter].DataType;
          if (currentFbOutputList[iter].IsArray)
          {
            newFbFromXml.Outputs.ElementAt(iter).ArraySize = (ushort)currentFbOutputList[iter].Count;
          }
        }

        //Установка значений по умолчанию и поиск связей для входов
        for (int iter = 0; iter < currentFbInputList.Count(); iter++)
        {
          Configurator.NewModel.Input element = newFbFromXml.Inputs.ElementAt(iter);
          if (currentFbInputList[iter].RegType == Enums.RegType.Const)
          {
            // Constant arrays keep their Values text. TIME constants are treated as Unix seconds
            // and converted to a date string. Other constants use the plain value text.
            element.DefaultValue = currentFbInputList[iter].IsArray ? currentFbInputList[iter].Values
              : currentFbInputList[iter].DataType == Enums.DataType.TIME ? ((uint)currentFbInputList[iter].Value).FromUnixTime().ToString()
              : currentFbInputList[iter].Value.ToString();
            element.DataType = currentFbInputList[iter].DataType;
            if (currentFbInputList[iter].IsArray)
            {
              element.ArraySize = (ushort)currentFbInputList[iter].Count;
            }
          }
          else
          {
            foreach (Configurator.NewModel.Output output in newFbFromXml.Outputs)
            {
              if (output.Address == currentFbInputList.ElementAt(iter).Value.ToString())
              {
                element.LinkOutput = new Link(newFbFromXml.Name, newFbFromXml.Order, output.Name);
                break;
              }
            }
            if (String.IsNullOrWhiteSpace(element.Output) && element.LinkOutput == null)
            {
              // The break leaves only the inner loop, so when several blocks have an output with a
              // matching address, the last block in the list supplies the link.
              foreach (Configurator.NewModel.FB foundedFb in result)
              {
                foreach (Configurator.NewModel.Output output in foundedFb.Outputs)
                {
                  if (output.Address == currentFbInputList[iter].Value.ToString())
                  {
                    element.LinkOutput = new Link(foundedFb.Name, foundedFb.Order, output.Name);
                    break;
                  }
                }
              }
            }
            if (String.IsNullOrWhiteSpace(element.Output) && element.LinkOutput == null)
            {
              foreach (BodyFB network in fbNetworkDecompile)
              {
                foreach (BodyLegs networkOutput in network.Output)
                {
                  if (networkOutput.Value == currentFbInputList[iter].Value)
                  {
                    var fbFromNetwork = result.ElementAt(fbNetworkDecompile.IndexOf(network));
                    var output = fbFromNetwork.Outputs.ElementAt(network.Output.IndexOf(networkOutput));
                    output.Address = networkOutput.Value.ToString();
                    element.LinkOutput = new Link(fbFromNetwork.Name, fbFromNetwork.Order, output.Name);
                    break;
                  }
                }
              }
            }
            if (String.IsNullOrWhiteSpace(element.Output) && element.LinkOutput == null)
            {
              // Creates a block from the first template with FbType 0 and at least one output. Its
              // first output takes the input's value as its address and its data type, so the
              // input has a source to link to. The new block is appended to result and laid out
              // with the others.
              var addedFb = new FB(App.FbTemplates.First(v => v.FbType == 0 && v.Outputs.Count() >= 1).GetDTO());
              result.Add(addedFb);
              UniqueFbName(addedFb, result);
              addedFb.Outputs.First().Address = currentFbInputList.ElementAt(iter).Value.ToString();
              addedFb.Outputs.First().DataType = currentFbInputList.ElementAt(iter).DataType;
              element.LinkOutput = new Link(addedFb.Name, addedFb.Order, addedFb.Outputs.First().Name);
            }
          }
          element.DataType = currentFbInputList[iter].DataType;
          if (currentFbInputList[iter].IsArray)
          {
            element.ArraySize = (ushort)currentFbInputList[iter].Count;
          }
        }
        // Counts are cast to byte, so they wrap above 255.
        newFbFromXml.VisibleInputs = (byte)currentFbInputList.Count();
        newFbFromXml.VisibleOutputs = (byte)currentFbOutputList.Count();
      }

      #endregion

      #region Разметка

      int horPos = 0;
      int verPos = 0;

      // Places five blocks per row, 250 units apart horizontally and 150 apart vertically. For
      // example, index 7 lands at x=500, y=150.
      for (int iter = 0; iter < result.Count; iter++)
      {
        if (horPos > 4)
        {
          verPos++;
          horPos = 0;
        }
        result.ElementAt(iter).PositionX = horPos * 250;
        result.ElementAt(iter).PositionY = verPos * 150;
        horPos++;
      }

      #endregion

      // The size is big-endian at bytes 2–3. For example, config[2]=0x01 and config[3]=0x20 give
      // 6+256+32 = 294.
      return new NewSchemeModel(result) { ExecuteFrequency = config[6 + (config[2] << 8) + config[3]] }; // частота - байт после размера блока исполняемых ФБ
    }

    /// <summary>
    /// Renames only when the block's current name occurs more than once in the list, and the block
    /// itself counts as one. Suffixes 1, 2, … are added to the template name, not the current name,
    /// and the first unused one is chosen. For example, a second "AND" becomes "AND1" if that name
    /// is free. fbNameList is lazily evaluated, so each check sees the current names.
    /// </summary>
    private static void UniqueFbName(FB fb, List<FB> listFb)
    {
      IEnumerable<string> fbNameList = listFb.Select(v => v.Name);
      string fbName = fb.GetTemplate().Name;
      if (fbNameList.Count(v => v == fb.Name) > 1)
      {
        for (int i = 1; i <= Int32.MaxValue; i++)
        {
          var iterName = fbName + i;
          if (!fbNameList.Contains(iterName))
          {
            fb.Name = iterName;
            return;
          }
        }
      }
    }

    #region Функции контроллера

    /// <summary>
    /// The file is opened inside try, so an open failure is also reported through error. That is
    /// why finally has to check for a null stream. Missing JSON members are ignored, and default
    /// and null values are skipped during deserialization.
    /// </summary>
    public static ControllerType LoadController(string file, out string error)
    {
      ControllerType result = null;
      FileStream fileStream = null;

      try
      {
        fileStream = File.OpenRead(file);
        var content = new byte[fileStream.Length];
        fileStream.Position = 0;
        fileStream.Read(content, 0, content.Length);

        var cont = Encoding.Default.GetString(content);
        result = JsonConvert.DeserializeObject<ControllerType>(cont, new JsonSerializerSettings()
        {
          MissingMemberHandling = MissingMemberHandling.Ignore,
          DefaultValueHandling = DefaultValueHandling.Ignore,
          NullValueHandling = NullValueHandling.Ignore
        });
        error = null;
      }
      catch (Exception ex)
      {
        error = "Ошибка загрузки контроллера " + file + ": " + ex.Message;
      }
      finally
      {
        if (fileStream != null)
        {
          fileStream.Close();
        }
      }

      return result;
    }
    #endregion

  }
}
