namespace SelveVik.Classes
{
    public class MySecurity
    {
    }
}
