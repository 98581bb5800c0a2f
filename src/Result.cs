/*
 * Wraps an outcome as a success flag, a value and a message. The untyped Result derives from
 * Result<object>, and implicit conversions let code return a raw value or an untyped Result where
 * a typed one is expected. IsFailure mirrors IsSuccess and is kept out of JSON.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.AiAssistant;

public record Result : Result<object>
{
    public static Result Success() => new() { IsSuccess = true };

    public static Result<TValue> Success<TValue>(TValue value) => new(value) { IsSuccess = true };

    public static new Result Failure(string message) => new() { IsSuccess = false, Message = message };
}

public record Result<T> : IResult
{
    public Result()
    {
    }

    public Result(T data) => Data = data;

    public T Data { get; init; }

    public bool IsSuccess { get; init; }

    [JsonIgnore]
    public bool IsFailure => !IsSuccess;

    public string Message { get; init; }

    public static implicit operator T(Result<T> result) => result.Data;

    /// <summary>
    /// A bare value converts to a successful result that holds it.
    /// </summary>
    public static implicit operator Result<T>(T value) => Success(value);

    /// <summary>
    /// Copies the flag and message but not the data, so Result.Failure("x") becomes a
    /// Result&lt;int&gt; with Data 0.
    /// </summary>
    public static implicit operator Result<T>(Result result) => new(default(T)) { IsSuccess = result.IsSuccess, Message = result.Message };

    public static Result<T> Success(T data) => new(data) { IsSuccess = true };

    public static Result<T> Failure(string message) => new() { Data = default, IsSuccess = false, Message = message };

    public object GetData() => Data;
}
