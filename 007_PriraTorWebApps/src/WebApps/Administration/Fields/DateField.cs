namespace PriraTor.WebApps.Administration.Fields
{
    public class DateField : Field
    {
    }
}
