// Stand-in for the game the launcher starts: prints the username, sound file and natives path it
// was given, reports a missing sound file on standard error, and runs about three seconds as a
// game session would before it exits.
import java.io.File;

public class Game {
    public static void main(String[] args) throws InterruptedException {
        for (String arg : args) {
            if (arg.startsWith("-username=")) {
                System.out.println("Username: " + arg.substring("-username=".length()));
            }
        }
        String soundFile = System.getProperty("soundFile");
        System.out.println("Sound file: " + soundFile);
        System.out.println("Natives: " + System.getProperty("java.library.path"));
        if (soundFile == null || !new File(soundFile).exists()) {
            System.err.println("Sound file not found: " + soundFile);
        }
        Thread.sleep(3000);
    }
}
