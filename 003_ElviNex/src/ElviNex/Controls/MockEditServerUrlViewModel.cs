/*
 * An empty view model whose only member is a parameterless constructor.
 */
using Caliburn.Micro;
using System.ComponentModel.DataAnnotations;

namespace ElviNex.Controls
{
  public class MockEditServerUrlViewModel
  {
    public MockEditServerUrlViewModel()
    {
        
    }
  }
}
