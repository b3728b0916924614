namespace Typer
{
  internal static class Info
  {
    public const string Name = "Ol Chiki Gaban";
    public const string Desc = "";

    public const string Company = "Tallazo Braneno";
    public const string Copyright = "Copyright © Tallazo Braneno 2024";
    public const string Version = "1.0.0";
    public const string packId = "sarsamurmu.typing.olchiki";
  }
}
