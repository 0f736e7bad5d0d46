// Stand-in for the platform: the CRM types the accounting module names.
namespace CALRIBEX.LANVARO.Model.CRM
{
    public class ContactDetails
    {
    }

    public class EntityImage : CALRIBEX.LANVARO.Model.EntityImage
    {
    }
}
