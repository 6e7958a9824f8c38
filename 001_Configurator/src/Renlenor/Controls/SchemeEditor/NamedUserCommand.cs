namespace Renlenor.Controls.SchemeEditor
{
    /// <summary>
    ///     Команда с отображаемым именем
    /// </summary>
    public abstract class NamedUserCommand : UserCommand
    {
        public string Caption { get; set; }
    }
}
