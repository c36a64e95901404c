using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Dynamic, user-specified expression evaluator.
/// 
/// We evaluate at runtime by compiling the user expression to an equivalent
/// sequence of lambdas, then executing the sequence.
/// 
/// We first use the <see cref="getTokens"/> method as a lexer to produce a
/// list of tokens from one of four types: sub-expression, operator, variable
/// and number.  We process sub-expressions recursively and return them as numbers.
/// 
/// We then process the token list with the <see cref="MakeCommandList"/> method
/// as a single-pass parser to produce a list of <see cref="ExprCommand"/>.  Each
/// <see cref="ExprCommand"/> contains 0 or 1 lambdas, depending on whether the
/// command pushes an operand or operator (1 lambda) or pops (0 lambdas).
/// 
/// Execution of the <see cref="ExprCommand"/> sequence is done with the
/// <see cref="Evaluate"/> method.
/// 
/// Reporting of PR[x] variables occurs during the lexical, parsing and execution
/// phases.
/// 
/// </summary>
public class DynamicExpressionEval : ExpressionEvalBase
{
  // Strings are immutable, so it's OK to return workingExpression to callers
  // without copying because no callers will be able to modify it.
  private string workingExpression;

  private List<ExprCommand> workingCommandList = new List< ExprCommand >();
  private Stack< float > workingOperandStack = new Stack< float >();
  private Stack< Func< float, float, float > > workingOperatorStack = new Stack< Func< float, float, float > >();
  private Dictionary< char, Func< float >> prValueAccessMap;

  public DynamicExpressionEval( 
    string expr,
    Dictionary< char, Func< float > > getterMap
    )
  {
    // Only the root converts. Sub-expressions come from the private constructor and are cut from
    // text that was already converted, so they are not converted again.
    expr = ConvertExpression( expr );
    workingExpression = expr;
    // Passing this as root makes every nested level record its PR accesses on the outermost
    // evaluator, which is the one callers hold.
    workingCommandList = MakeCommandList( this, workingExpression, getterMap );
  }

  private DynamicExpressionEval(
    string expr, 
    DynamicExpressionEval root,
    Dictionary< char, Func< float > > getterMap,
    bool convert
    )
  {
    workingExpression = expr;
    workingCommandList = MakeCommandList( root, workingExpression, getterMap );
  }
  
  public string RawExpression()
  {
    return workingExpression;
  }

  /// <summary>
  /// Answers 9999f when no access was recorded for key. The stored getter runs on every call, so
  /// the result is recomputed each time.
  /// </summary>
  public float PRValue( char key )
  {
    if( prValueAccessMap == null )
      return 9999f;

    if( !prValueAccessMap.ContainsKey( key ) )
      return 9999f;

    return prValueAccessMap[ key ]( );
  }

  void AddPRValueAccess( char key, Func< float > getter )
  {
    // Initializer
    if( prValueAccessMap == null )
      prValueAccessMap = new Dictionary< char, Func< float > >();

    // A later occurrence of the same key replaces the earlier one.
    prValueAccessMap[ key ] = getter;
  }
  
  // Executes the command sequence prepared earlier by MakeCommandList.
  // Data structures that don't need to be freshly allocated each time around
  // are held as members. They must be cleared at the start of each execution.
  public float Evaluate()
  {
    workingOperandStack.Clear();
    workingOperatorStack.Clear();

    float result = 0f;

    for( int i = 0, e = workingCommandList.Count; i < e; i++ )
    {
      // Each command gets the previous command's result. A push_operand without an ExprOp uses it
      // to put an operator's result back on the stack. Example: "a-b" with a=5, b=2 runs push 5,
      // push -, push 2, pop_operator giving 3, push 3, pop_result giving 3.
      result = workingCommandList[ i ].Execute( workingOperandStack, workingOperatorStack, result );
    }

    return result;
  }

  // Textual expressions are analyzed, syntax is checked, and an equivalent list of
  // commands prepared for execution.
  List< ExprCommand > MakeCommandList(
    DynamicExpressionEval root,
    string expression, 
    Dictionary< char, Func< float >> getterMap )
  {
    // Marks that no variable token is waiting to be paired with a following literal or group.
    char INVALID = '0';
    List< string > tokens = getTokens( expression );
    // Shadow stack of placeholder zeros that only counts operands. Popping it when empty throws
    // InvalidOperationException, so an empty expression or an operator without two operands fails
    // here at construction rather than in Evaluate.
    Stack< float > operandStack = new Stack< float >();
    Stack< char > operatorStack = new Stack< char >();
    List< ExprCommand > commandList = new List< ExprCommand >();

    // tracks availability for PRValue
    char previousToken = INVALID;
    
    for( int i = 0; i < tokens.Count; )
    {
      string token = tokens[ i ];
      
      char firstCharacter = token[ 0 ];
      
      if( firstCharacter == '(' )
      {
        string subexpr = getSubExpression( tokens, ref i );

        // Recursive invocation to evaluate subexpression.
        DynamicExpressionEval subeval = 
          new DynamicExpressionEval( subexpr, root, getterMap, false );

        // Record the subexpression as an immediate command
        ExprOp subop = new ExprOp( subeval.Evaluate );
        commandList.Add( new ExprCommand( ExprCommand.cmd.push_operand, subop ) );

        // Record the parenthesized subexpression availability, if any, for root.PRValue()
        if( previousToken != INVALID )
        {
          // A variable directly before a group gets the group's value as its PR access.
          root.AddPRValueAccess( previousToken, subeval.Evaluate );
        }

        // reset PRValue tracker
        previousToken = INVALID;

        // note subexpressions are materialized as ONE working stack spot
        operandStack.Push( 0f );

        // the index was already advanced by getSubExpression
        continue;
      }
      else if( firstCharacter == ')' )
      {
        throw new ArgumentException( "Mis-matched parentheses in expression" );
      }
      else if( _operatorsString.IndexOf( firstCharacter ) >= 0 )
      {
        // Position in _operatorsString acts as precedence. A stacked operator at the same or a
        // later position is emitted before the incoming one, so equal operators associate left:
        // a-b-c runs as (a-b)-c.
        while( ( operatorStack.Count > 0 )
          &&
          ( _operatorsString.IndexOf( firstCharacter ) <= _operatorsString.IndexOf( operatorStack.Peek() ) ) )
        {
          // pop_operator applies the operator, and the push_operand without an ExprOp that follows
          // puts its result back.
          commandList.Add( new ExprCommand( ExprCommand.cmd.pop_operator ) );
          commandList.Add( new ExprCommand( ExprCommand.cmd.push_operand ) );
          operatorStack.Pop();
          
          // commanded pop operator resulted in two pops, see above
          operandStack.Pop();
          operandStack.Pop();
          operandStack.Push( 0f );
        }
        // _operations is indexed in step with _operatorsString.
        commandList.Add( new ExprCommand( ExprCommand.cmd.push_operator , new ExprOp( _operations[ _operatorsString.IndexOf( token ) ] ) ) );
        operatorStack.Push( firstCharacter );
      }
      else
      {
        // token represents a variable
        Func< float > getter;
        if( !getterMap.TryGetValue( firstCharacter, out getter ) )
        {
          // Invariant culture keeps '.' as the decimal separator under any locale. A token that is
          // neither a known variable nor a number throws FormatException here.
          float fvalue = float.Parse( token, CultureInfo.InvariantCulture );
          getter = new Func< float >( () => fvalue ); // just make a function that returns value
          // Record the numerical literal availability for root.PRValue()
          if( previousToken != INVALID )
          {
            // A literal right after a variable becomes that variable's PR access. Operator tokens
            // leave the tracker set, so a variable followed by an operator and a literal records
            // the literal too.
            root.AddPRValueAccess( previousToken, getter );
          }
          // reset PRValue tracker
          previousToken = INVALID;
        }
        else
        {
          // remember this variable access for PRValue
          previousToken = firstCharacter;
        }
        commandList.Add( new ExprCommand( ExprCommand.cmd.push_operand , new ExprOp( getter ) ) );
        operandStack.Push( 0f );
      }
      i++;
    }
    
    // Leftover operators are emitted from the top of the stack down.
    while( operatorStack.Count > 0 )
    {
      commandList.Add( new ExprCommand( ExprCommand.cmd.pop_operator ) );
      commandList.Add( new ExprCommand( ExprCommand.cmd.push_operand, null ) );
      operatorStack.Pop();
      operandStack.Pop();
      operandStack.Pop();
      operandStack.Push( 0f );
    }
    
    // drain last result from stack
    commandList.Add( new ExprCommand( ExprCommand.cmd.pop_result ) );
    // A well-formed expression leaves exactly one placeholder here.
    operandStack.Pop();
    
    return commandList;
  }

  /// <summary>
  /// Holds either a value getter or a binary operation. The other field stays null.
  /// </summary>
  private class ExprOp
  {
    Func<float> operandGet;
    Func<float, float, float> operandMake;

    public ExprOp( Func<float> getValue )
    {
      operandGet = getValue;
    }

    public ExprOp( Func<float, float, float> makeValue )
    {
      operandMake = makeValue;
    }

    // This method contains the command that Get's.
    public float Value()
    {
      // Only valid on an ExprOp built with a getter.
      return operandGet();
    }

    // This method contains the command that Makes.
    public Func< float, float, float > OperandMake()
    {
      return operandMake;
    }
  }

  private class ExprCommand
  {
    public enum cmd { push_operand, push_operator, pop_operator, pop_result };

    cmd command;
    ExprOp op;

    public ExprCommand( cmd pushPop, ExprOp theOp )
    {
      command = pushPop;
      op = theOp;
    }

    /// <summary>
    /// Leaves op null. On push_operand that means the previous result is pushed.
    /// </summary>
    public ExprCommand( cmd pushPop )
    {
      command = pushPop;

      // Disallow anonymous creation of operators with no operation value (yet!)
      if( command == cmd.push_operator )
        throw new System.InvalidOperationException( command.ToString() );
    }

    /// <summary>
    /// Run a sequence of commands to evaluate objectified expression.
    /// </summary>
    /// <param name="operandStack">operandStack tracks state of evaluation.</param>
    /// <returns>Value of expression.</returns>
    public float Execute( 
      Stack< float > operandStack, 
      Stack< Func< float, float, float > > operatorStack,
      float previousResult )
    {
      if( command == cmd.push_operand )
      {
        // pushing an operand means doing the "get" delegated to this command.
        if( op == null )
        {
          // no get command; the result of the previous command is pushed
          operandStack.Push( previousResult );
          return previousResult;
        }
        else
        {
          float val = op.Value();
          operandStack.Push( val );
          return val;
        }
      }

      if( command == cmd.pop_result )
      {
        return operandStack.Pop();
      }

      if( command == cmd.push_operator )
      {
        operatorStack.Push( op.OperandMake() );
        return previousResult;  // stack not changed
      }

      if( command == cmd.pop_operator )
      {
        Func< float, float, float > operation = operatorStack.Pop();
        // The right operand was pushed last, so it pops first. For a-b, second is b and first is
        // a.
        float second = operandStack.Pop();
        float first = operandStack.Pop();
        return operation( first, second );
      }

      // Reached only by a cmd value outside the four handled above.
      throw new System.InvalidOperationException();
    }
  }
}
