using System.Dynamic;

/// <summary>
/// Summary description for CustomException
/// </summary>
public class CustomException
{
    /// <summary>
    /// Members can be attached to this object at run time, and access to them is bound only at
    /// execution.
    /// </summary>
    dynamic expando = new ExpandoObject();

    public CustomException()
    {
    }

}
