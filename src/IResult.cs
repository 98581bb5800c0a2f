/*
 * A result whose data can be read without knowing its type.
 */
namespace Dorvatix.AiAssistant;

public interface IResult
{
    object GetData();
}
