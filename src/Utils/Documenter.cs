/*
 * Empty class with only a parameterless constructor and no state.
 */
using Utilities;

namespace TreeLanguage.Utils
{
  public class Documenter
  {
    public Documenter()
    {
    }
  }
}
