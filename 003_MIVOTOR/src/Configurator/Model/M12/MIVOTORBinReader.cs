using System;

namespace Configurator.Model.M12
{
   /// <summary>
   /// Описывает тип данных. 
   /// </summary>
   public enum EDataType
   {
      Boolean   = 0x00,         //0 Логический
      Byte      = 0x01,         //1 Байт
      Word      = 0x02,         //2 Слово
      DWord     = 0x03,         //3 Двойное слово
      Float     = 0x04,         //4 Нормализованное число с плавающей точкой
      DateTime  = 0x05          //5 Дата и время
   }

   /// <summary>
   /// Тип переменной. 
   /// </summary>
   public enum EValueType
   {
      MeasurType     = 0x0100,   //Измерительная
      SetPointType   = 0x0200,   //Уставка
      ParameterType  = 0x0400,   //Параметр
      InformType     = 0x0800    //Информационная
   }
}
