using Configurator.Model;
using System.IO;
using Microsoft.Win32;
using System.Windows;

namespace Configurator.Interfaces
{
public interface IFileItem
{
  /// <summary>
  /// Имя файла без расширения
  /// </summary>
  string Name
  {
    get;
    set;
  }

  string Location
  {
    get;
    set;
  }

  /// <summary>
  /// Если имя файла изменено, надо старый файл преименовать в новый
  /// </summary>
  bool IsNameChanged
  {
    get;
    set;
  }

  object GetDTO();

  string Extension { get; }

  /// <summary>
  /// Отдает полный путь к файлу, включая имя и расширение 
  /// </summary>
  string Path
  {
    get;
  }
}
}
