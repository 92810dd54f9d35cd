// A stand-in for the game's assembly: its ConnectPanel has m_connectRoot and Start, and no m_root.
public class ConnectPanel {

    public object m_connectRoot;

    void Start() {
    }
}
