// A placeholder for the setup program that the vendor's site offers: it does nothing.
class Setup { static void Main() { } }
