/*
 * Available field known only by a name fixed at construction.
 */
namespace WelroMex.Models.Administration
{
    public class AvailableFieldModel
    {
        public AvailableFieldModel(string name)
        {
            Name = name;
        }
        
        public string Name { get;  }
    }
}
