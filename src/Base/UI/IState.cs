/*
 * Generic state interface with push, enter, exit and pop hooks that receive the StateStack, plus
 * Update.
 */
namespace Base.UI
{
    public interface IState<TContext>
    {
        void Push(StateStack<TContext> stateStack);

        void Enter(StateStack<TContext> stateStack);

        void Exit(StateStack<TContext> stateStack);

        void Pop(StateStack<TContext> stateStack);

        void Update();
    }
}
